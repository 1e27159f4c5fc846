using System;
using System.Collections.Generic;
using System.Windows;

namespace telvoTro.Models
{
    /// <summary>
    /// Contains the IV-data points plus, IV-parameters and datetime for IV measurements.
    /// </summary>
    public class IVdata
    {
        /// <summary>
        /// Power Conversion Efficiency.
        /// </summary>
        public double PCE { get; set; }
        /// <summary>
        /// Open circuit voltage.
        /// </summary>
        public double Voc { get; set; }
        /// <summary>
        /// Short circuit current.
        /// </summary>
        public double Isc { get; set; }
        /// <summary>
        /// Short circuit current density.
        /// </summary>
        public double Jsc { get; set; }
        /// <summary>
        /// Fill factor.
        /// </summary>
        public double FF { get; set; }
        /// <summary>
        /// MPP voltage.
        /// </summary>
        public double MPPV { get; set; }
        /// <summary>
        /// MPP current.
        /// </summary>
        public double MPPI { get; set; }
        /// <summary>
        /// Series resistance at Voc.
        /// </summary>
        public double Rs { get; set; }
        /// <summary>
        /// Parallel resistance at Jsc.
        /// </summary>
        public double Rsh { get; set; }
        /// <summary>
        /// Measurement date.
        /// </summary>
        public DateTime DateOfMeasurement { get; set; } = DateTime.Now;

        /// <summary>
        /// List of datapoints of the I-V curve.
        /// </summary>
        public List<Point> DataPoints = new List<Point>();
    }
}
