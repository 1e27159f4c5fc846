/*
 * Declares Screen, an empty class in SMUlib with no members or behaviour.
 */
using System.Windows;

namespace SMUlib
{
    public class Screen
    {
    }
}
