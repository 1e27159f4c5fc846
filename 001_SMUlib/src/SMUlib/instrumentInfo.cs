/*
 * Pairs an instrument's numeric ID and port name with a display name that the constructor picks
 * from the ID.
 */
namespace SMUlib
{
    public class instrumentInfo
    {
        public string name { get; set; }
        public string port { get; set; }
        public int idn { get; set; }

        public instrumentInfo(int IDN, string portName)
        {
            idn = IDN;
            port = portName;
            // Only the two IDs below map to a name. Any other value, including zero, gives
            // "Unknown".
            switch (IDN)
            {
                case 1000019:
                    name = "4CH SMU8CH";
                    break;
                case 1000020:
                    name = "8CH SMU8CH";
                    break;
                default:
                    name = "Unknown";
                    break;
            }
        }
    }
}
