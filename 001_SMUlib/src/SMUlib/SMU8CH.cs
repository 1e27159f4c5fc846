/*
 * Pairs the SMU base class with ISMU and declares no members of its own.
 */
using System.Windows.Controls;

namespace SMUlib
{
    public class SMU8CH : SMU, ISMU
    {
        #region Ctor

        #endregion

        #region Methods

        #endregion
    }
}
