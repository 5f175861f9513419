/*
 * Seat indexes for vehicles, where names share values: Driver and LeftFront are both -1, and
 * Passenger and RightFront are both 0.
 */
namespace Solvario.Fivem.Common.Server.Models
{
    public enum VehicleSeat
    {
	    None = -3,
	    Any = -2,
	    Driver = -1,
	    Passenger = 0,
	    LeftFront = -1,
	    RightFront = 0,
	    LeftRear = 1,
	    RightRear = 2,
	    ExtraSeat1 = 3,
	    ExtraSeat2 = 4,
	    ExtraSeat3 = 5,
	    ExtraSeat4 = 6,
	    ExtraSeat5 = 7,
	    ExtraSeat6 = 8,
	    ExtraSeat7 = 9,
	    ExtraSeat8 = 10,
	    ExtraSeat9 = 11,
	    ExtraSeat10 = 12,
	    ExtraSeat11 = 13,
	    ExtraSeat12 = 14
    }
}
