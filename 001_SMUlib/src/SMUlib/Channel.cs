/*
 * Per-channel state: two index values starting at zero, plus a CalibrationParameters instance of
 * its own.
 */
namespace SMUlib
{
    public class Channel
    {
        //execute parameters
        public int vpgaIndex { get; set; } = 0;
        public int cpgaIndex { get; set; } = 0;

        public CalibrationParameters CalibrationParameters { get; set; } = new CalibrationParameters();

    }

}
