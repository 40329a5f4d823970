using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace LorreNix.PlatformPackage {
    /// <summary>
    /// One sample of the four corner loads of a plate, with its tick counter and wall-clock time.
    /// </summary>
    [Serializable]
    public class TickInformation
    {
        public float frontLeft;
        public float frontRight;
        public float rearLeft;
        public float rearRight;
        public static float TickToMillisecond
        {
            get
            {
                // Duration of a single tick, in milliseconds.
                return 0.010660413f;
            }
        }
        // Those information are calculated when building.
        [NonSerialized]
        public int ticks;
        [NonSerialized]
        public DateTime realTime;

        public TickInformation()
        {
            realTime = DateTime.Now;
            ticks = 0;
            frontLeft = frontRight = rearLeft = rearRight = 0.0f;
        }
        public TickInformation(DateTime realTime, int ticks, float frontLeft, float frontRight, float rearLeft, float rearRight)
        {
            this.realTime = realTime;
            this.ticks = ticks;
            this.frontLeft = frontLeft;
            this.frontRight = frontRight;
            this.rearLeft = rearLeft;
            this.rearRight = rearRight;
        }
        public TickInformation(TickInformation other)
        {
            realTime = other.realTime;
            ticks = other.ticks;
            frontLeft = other.frontLeft;
            frontRight = other.frontRight;
            rearLeft = other.rearLeft;
            rearRight = other.rearRight;
        }
        // Single-time constructor. Exception about ticks and realTime.
        // Just creation a set of ticks at that exact moment, which was taken directly from
        //  the serial connection from the platform.
        public TickInformation(List<string> hexList)
        {
            // ticks is the 3rd measure of a minus positive measure series from the serial connection
            ticks = GetValueFromInformation(hexList, 3, 2);
            // hexList holds one hex string per entry. Entries 3-4 are the tick, then three entries
            // per corner: rear-left at 5, rear-right at 8, front-right at 11, front-left at 14.
            // Fewer than 17 entries makes GetRange throw.
            realTime = DateTime.Now;

            // Similar goes with decimal on this one.
            frontLeft = GetValueFromInformation(hexList, 14, 3) / 10000f;
            frontRight = GetValueFromInformation(hexList, 11, 3) / 10000f;
            rearLeft = GetValueFromInformation(hexList, 5, 3) / 10000f;
            rearRight = GetValueFromInformation(hexList, 8, 3) / 10000f;
        }
        // Another constructor but with previously obtained datas and ticks to come.
        public TickInformation(List<string> hexList, ref int previousTick, ref DateTime previousDate)
        {
            // Initialize ticks and date. Could occur if
            //  the constructor is used for the first data of the series.
            if (previousTick == -1)
            {
                // -1 marks the first sample of a series: the tick difference is then 0 and
                // realTime is the current time.
                previousTick = GetValueFromInformation(hexList, 3, 2);
                previousDate = DateTime.Now;
            }
            // ticks is the 3rd measure of a minus positive measure series from the serial connection
            ticks = GetValueFromInformation(hexList, 3, 2);

            // calculate the real time and remaining ticks for the next time.
            realTime = previousDate.AddMilliseconds(((18761 + ticks - previousTick) % 18761) * TickToMillisecond);

            // Similar goes with decimal on this one.
            frontLeft = GetValueFromInformation(hexList, 14, 3) / 10000f;
            // The tick difference used for realTime wraps at 18761: a previous tick of 18760 and a
            // current tick of 5 give 6 ticks, about 0.064 ms.
            frontRight = GetValueFromInformation(hexList, 11, 3) / 10000f;
            rearLeft = GetValueFromInformation(hexList, 5, 3) / 10000f;
            rearRight = GetValueFromInformation(hexList, 8, 3) / 10000f;

            // Because it is useful for this case.
            previousTick = ticks;
            // previousDate takes the wall-clock time of this call, not realTime, so the next
            // sample is timed from when this one was parsed.
            previousDate = DateTime.Now;
        }

        //Core conversion from serial connection
        private int GetValueFromInformation(List<string> information, int startIndex, int count)
        {
            // Joins count entries and parses them as one hex number: "01","86","A0" gives 0x0186A0
            // = 100000, a load of 10 after the /10000 scaling. Text that isn't hex throws
            // FormatException.
            return int.Parse(string.Join("", information.GetRange(startIndex, count)), System.Globalization.NumberStyles.HexNumber);
        }

        public TimeSpan GetAge()
        {
            return DateTime.Now - realTime;
        }

        /// <summary>
        /// Adds every corner whose bit is set in flag, so a combined flag sums several corners.
        /// </summary>
        public float GetWeight(PlatformWeightFlag flag)
        {
            // Start with a fresh variable ...
            float factor = 0f;
            // and go through all platforms with flags.
            if (CheckFlag(flag, PlatformWeightFlag.FrontLeft)) factor+= frontLeft;
            if (CheckFlag(flag, PlatformWeightFlag.FrontRight)) factor+= frontRight;
            if (CheckFlag(flag, PlatformWeightFlag.RearLeft)) factor+= rearLeft;
            if (CheckFlag(flag, PlatformWeightFlag.RearRight)) factor+= rearRight;

            return factor;
        }

        // This one checks if the flag is in another.
        private bool CheckFlag(PlatformWeightFlag flag, PlatformWeightFlag needed)
        {
            return ((flag & needed) != 0);
        }

        // This is where we add math operators.

        public static TickInformation operator +(TickInformation t, TickInformation u)
        {
            // The logic remains the same for all operators : work core only with decimals
            // while keeping the initial values in the constructor.
            return new TickInformation(
                t.realTime,
                t.ticks,
                t.frontLeft + u.frontLeft,
                t.frontRight + u.frontRight,
                t.rearLeft + u.rearLeft,
                t.rearRight + u.rearRight);
        }
        /// <summary>
        /// realTime and ticks always come from the left operand; only the loads change.
        /// </summary>
        public static TickInformation operator -(TickInformation t, TickInformation u)
        {
            return t + u * -1f;
        }
        public static TickInformation operator *(TickInformation t, float n)
        {
            return new TickInformation(
                t.realTime,
                t.ticks,
                t.frontLeft * n,
                t.frontRight * n,
                t.rearLeft * n,
                t.rearRight * n);
        }
        /// <summary>
        /// An n of 0 gives infinite or NaN loads.
        /// </summary>
        public static TickInformation operator /(TickInformation t, float n)
        {
            return t * (1 / n);
        }
        public static TickInformation operator *(float n, TickInformation t)
        {
            return new TickInformation(
                t.realTime,
                t.ticks,
                t.frontLeft * n,
                t.frontRight * n,
                t.rearLeft * n,
                t.rearRight * n);
        }

        // Sum of the forces applied on all platforms.
        public float GetTotalWeight()
        {
            return frontLeft + frontRight + rearLeft + rearRight;
        }

        // ToString converter for debugging purpose.
        public override string ToString()
        {
            return "TickInformation{" +
                ticks + "; " +
                frontLeft + "; " +
                frontRight + "; " +
                rearLeft + "; " +
                rearRight + "}";
        }
    }

}
