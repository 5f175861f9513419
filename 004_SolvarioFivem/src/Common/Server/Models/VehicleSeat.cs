namespace Solvario.Fivem.Common.Server.Models
{
    public enum VehicleSeat
    {
        None = -3,
        Any = -2,
        Driver = -1,
        Passenger = 0,

        /// <summary>
        /// These are aliases. LeftFront equals -1 and RightFront equals 0, so a value prints as
        /// whichever name the runtime picks.
        /// </summary>
        LeftFront = Driver,
        RightFront = Passenger,
        LeftRear = 1,
        RightRear = 2,

        ExtraSeat1 = 3,

        /// <summary>
        /// Each ExtraSeat after ExtraSeat1 is one higher, so ExtraSeat12 is 14.
        /// </summary>
        ExtraSeat2,

        ExtraSeat3,

        ExtraSeat4,

        ExtraSeat5,

        ExtraSeat6,

        ExtraSeat7,

        ExtraSeat8,

        ExtraSeat9,

        ExtraSeat10,

        ExtraSeat11,

        ExtraSeat12
    }
}
