using CommunityToolkit.Mvvm.ComponentModel;

namespace telvoTro.Models
{
    /// <summary>
    /// Keeps MPPVmin &lt;= InitialVoltage &lt;= MPPVmax by moving InitialVoltage whenever a bound
    /// changes. The two bounds are never checked against each other.
    /// </summary>
    public class MPPparameters : ObservableObject
    {
        private double mppvMin = 0.0;
        private double mppvMax = 1.0;
        private double initialVoltage = 0.5;

        /// <summary>
        /// Minimum search interval voltage for MPP - make sure it's different from maximum 
        /// </summary>
        public double MPPVmin
        {
            get => mppvMin;
            set 
            {
                // InitialVoltage moves before mppvMin is stored, so its setter still clamps
                // against the old minimum. With bounds 0.0 to 1.0, setting 0.7 moves a 0.5 start
                // to 0.7.
                if (initialVoltage < value) InitialVoltage = value;
                if (initialVoltage > MPPVmax) InitialVoltage = MPPVmax;
                SetProperty(ref mppvMin, value);
            }
        }

        /// <summary>
        /// Maximum search interval voltage for MPP - make sure it's different from minimum 
        /// </summary>
        public double MPPVmax
        {
            get => mppvMax;
            set
            {
                if (initialVoltage > value) InitialVoltage = value;
                if (initialVoltage < MPPVmin) InitialVoltage = MPPVmin;
                SetProperty(ref mppvMax, value);
            }
        }

        /// <summary>
        /// The voltage at which the search starts 
        /// </summary>
        public double InitialVoltage
        {
            get => initialVoltage;
            set
            {
                if (value < MPPVmin) value = MPPVmin;
                if (value > MPPVmax) value = MPPVmax;
                SetProperty(ref initialVoltage, value);
            }
        }
    }
}
