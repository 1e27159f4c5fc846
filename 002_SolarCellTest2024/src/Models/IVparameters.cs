/*
 * Holds the settings for an IV sweep and the hardware limits of the source-measure channels as a
 * bindable object. Properties built on SetProperty raise PropertyChanged only when the value
 * differs. The sweep settings also raise ParameterHasChanged on every assignment, equal or not,
 * and Interval raises IntervalChanged before it. The four 4CH limits instead set HWhasChanged when
 * they really change, so other code can test whether a limit was edited; nothing in this class
 * clears that flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace telvoTro.Models
{
    public class IVparameters : ObservableObject
	{
        /// <summary>
        /// These are public delegate fields rather than events, so any holder may assign or invoke
        /// them. Clone copies them, so a clone notifies the same handlers.
        /// </summary>
        public EventHandler? IntervalChanged;
        public EventHandler? ParameterHasChanged;

        private double vmin = 0;
        private double vmax = 1;
        private double vstep = 50;
        private int vRange = 0;
        private int cRange = 0;
        private int directionindex = 0;
        private bool setVtoZeroAfterIV = true;
        private bool setVtoMPPVafterIV = false;
        private double interval = 10;
        

        private double neg4CHVoltageLimit = -10.0;
        private double pos4CHVoltageLimit = 10.0;

        /// <summary>
        /// Plain auto-properties: changing these raises no notification and does not touch
        /// HWhasChanged.
        /// </summary>
        public int vpgaIndex { get; set; } = 0;
        public int cpgaIndex { get; set; } = 0;

        private bool is2wire = true;
        public bool Is2wire
        {
            get { return is2wire; }
            set { SetProperty(ref is2wire, value); }
        }
        private bool is4wire = false;
        public bool Is4wire
        {
            get { return is4wire; }
            set { SetProperty(ref is4wire, value); }
        }
        public double Neg4CHVoltageLimit
        {
            get { return neg4CHVoltageLimit; }
            // SetProperty returns false for an equal value, so reassigning the same limit leaves
            // HWhasChanged as it was.
            set { if (SetProperty(ref neg4CHVoltageLimit, value)) HWhasChanged = true; }
        }
        public double Pos4CHVoltageLimit
        {
            get { return pos4CHVoltageLimit; }
            set { if (SetProperty(ref pos4CHVoltageLimit, value)) HWhasChanged = true; }
        }
        /// <summary>
        /// Starts true so the limits count as changed before any edit. This class only ever sets it
        /// to true.
        /// </summary>
        public bool HWhasChanged { get; set; } = true;


        private double pos4CHCurrentLimit = 50;
        public double Pos4CHCurrentLimit
        {
            get { return pos4CHCurrentLimit; }
            set { if (SetProperty(ref pos4CHCurrentLimit, value)) HWhasChanged = true; }
        }

        private double neg4CHCurrentLimit = -50;
        public double Neg4CHCurrentLimit
        {
            get { return neg4CHCurrentLimit; }
            set { if (SetProperty(ref neg4CHCurrentLimit, value)) HWhasChanged = true; }
        }

        private double currentLimit8CH = 40;
        /// <summary>
        /// Unlike the 4CH limits, a change here does not set HWhasChanged.
        /// </summary>
        public double CurrentLimit8CH
        {
            get { return currentLimit8CH; }
            set { SetProperty(ref currentLimit8CH, value); }
        }

        public double Vmin
        {
            get { return vmin; }
            set { SetProperty(ref vmin, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public double Vmax
        {
            get { return vmax; }
            set { SetProperty(ref vmax, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty);}
        }
        public double Vstep
        {
            get { return vstep; }
            // Zero or negative steps are replaced by 1 before storing; for example, setting -5
            // stores 1 and notifies listeners with 1.
            set { if (value <= 0) { value = 1; } SetProperty(ref vstep, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public int VoltageRange
        {
            get { return vRange; }
            set { SetProperty(ref vRange, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public int CurrentRange
        {
            get { return cRange; }
            set { SetProperty(ref cRange, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public int DirectionIndex
        {
            get { return directionindex; }
            set { SetProperty(ref directionindex, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool SetVoltageToZeroAfterIV
        {
            get { return setVtoZeroAfterIV; }
            set { SetProperty(ref setVtoZeroAfterIV, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool SetVoltageToMPPVafterIV
        {
            get { return setVtoMPPVafterIV; }
            set { SetProperty(ref setVtoMPPVafterIV, value); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        public double Interval
        {
            get { return interval; }
            // IntervalChanged is raised first and then ParameterHasChanged, so interval listeners
            // run before the general ones.
            set { SetProperty(ref interval, value); IntervalChanged?.Invoke(this, EventArgs.Empty); ParameterHasChanged?.Invoke(this, EventArgs.Empty); }
        }
        

        /// <summary>
        /// MemberwiseClone copies every field shallowly, including both handler delegates. All
        /// other fields are value types, so editing the clone's sweep values leaves the original
        /// alone, and no change notifications are raised.
        /// </summary>
        public IVparameters Clone()
        {
            return (IVparameters)this.MemberwiseClone();
        }
    }
}
