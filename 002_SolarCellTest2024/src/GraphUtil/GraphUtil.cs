/*
 * Maps a selection index to a GraphType, reading the index according to which shared option list
 * from Declarations is passed in.
 */
using System.Collections.ObjectModel;
using telvoTro.Globals;

namespace telvoTro.GraphUtil
{
    public static class GraphUtil
    {
        /// <summary>
        /// The lists are compared with ==, which for ObservableCollection is reference equality. A
        /// separate collection holding the same strings therefore falls through to IvsV.
        /// </summary>
        public static GraphType GetGraphType(ObservableCollection<string> GraphTypes, int graphTypeIndex)
        {
            // Both of these lists share the same 0..10 index mapping. An index outside that range
            // gives IvsV.
            if (GraphTypes == Declarations.GraphTypes || GraphTypes == Declarations.GraphTypesExt)
            {
                switch (graphTypeIndex)
                {
                    case 0:
                        return GraphType.IvsV;
                    case 1:
                        return GraphType.JvsV;
                    case 2:
                        return GraphType.PvsV;
                    case 3:
                        return GraphType.logIvsV;
                    case 4:
                        return GraphType.PCEvsTime;
                    case 5:
                        return GraphType.VocVsTime;
                    case 6:
                        return GraphType.IscVsTime;
                    case 7:
                        return GraphType.JscVsTime;
                    case 8:
                        return GraphType.FFvsTime;
                    case 9:
                        return GraphType.MPPVvsTime;
                    case 10:
                        return GraphType.MPPIvsTime;
                    default:
                        return GraphType.IvsV;
                }
            }
            else if (GraphTypes == Declarations.GraphTypesMPP)
            {
                // The MPP list maps index 0 to PCE, 1 to MPPV and 2 to MPPI. Any other index
                // breaks out to the IvsV fallback.
                switch (graphTypeIndex)
                {
                    case 0:
                        return GraphType.PCEvsTime;
                    case 1:
                        return GraphType.MPPVvsTime;
                    case 2:
                        return GraphType.MPPIvsTime;
                    default:
                        break;
                }
            }

            // This is reached for an unrecognised list or an unmapped MPP index.
            return GraphType.IvsV;
        }
    }
}
