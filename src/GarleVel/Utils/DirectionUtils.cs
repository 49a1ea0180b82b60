/*
 * Maps the direction from one point to another onto a compass Facing using 4, 6, 8 or 16 sectors,
 * and converts Facing values to angles, 16-way indices and lowercase names. Each sector method
 * takes Mathf.Atan2 of the x/y difference in degrees, which lies in -180..180 counterclockwise
 * from +x, and ignores z. It then tests sectors in order through AngleBetween, so an angle on a
 * boundary goes to the first sector listed. The angle, index and string conversions share one
 * order: EAST at 0, then counterclockwise in 22.5-degree steps.
 */
using System;
using UnityEngine;


namespace GarleVel.Utils
{
    public static class DirectionUtils
    {
        /// <summary>
        /// Delegates to the 6-way split, so callers never receive NORTH or SOUTH from here;
        /// switching the delegate changes the set of facings every caller can see.
        /// </summary>
        public static Facing DetermineDirection(Vector3 position, Vector3 destination)
        {
            return determine6WayDirection(position, destination);
        }

        //calculate angle based on lock on target
        public static Facing determine4WayDirection(Vector3 position, Vector3 destination)
        {
            // The difference is position minus destination, so the angle points from the
            // destination back to this position. That is why an angle near 0 means WEST: position
            // (0,0) and destination (-5,0) give Atan2(0, 5) = 0.
            float angle = Mathf.Atan2(position.y - destination.y, position.x - destination.x) * Mathf.Rad2Deg;
            // WEST and EAST each span 120 degrees and NORTH and SOUTH only 60. Exactly ±60 falls
            // to WEST because these bounds are inclusive, while the later tests are strict.
            if (angle <= 60 && angle >= -60)
            {
                return Facing.WEST;
            }
            else
            {
                if (angle > 60 && angle < 120)
                {
                    return Facing.SOUTH;
                }
                else
                {
                    if (angle < -60 && angle > -120)
                    {
                        return Facing.NORTH;
                    }
                    // Reached for |angle| >= 120, including exactly ±120, because the SOUTH and
                    // NORTH tests exclude their ends.
                    return Facing.EAST;
                }
            }
        }

        //calculate angle based on lock on target
        // used for facing resolution based on other units/targets & lock on
        public static Facing determine6WayDirection(Vector3 position, Vector3 destination)
        {
            // Points from position to destination. Because boundary ties go to the earlier test,
            // straight up (90) returns NE and straight down (-90) returns SW; coincident points
            // give Atan2(0,0) = 0 and so EAST.
            float angle = Mathf.Atan2(destination.y - position.y, destination.x - position.x) * Mathf.Rad2Deg;

            // Six sectors: EAST and WEST are 45 degrees wide, and the four diagonals are 67.5
            // degrees each.
            if (AngleBetween(angle, 22.5f, -22.5f))
            {
                return Facing.EAST;
            }
            if (AngleBetween(angle, 90, 22.5f))
            {
                return Facing.NE;
            }
            if (AngleBetween(angle, 157.5f, 90))
            {
                return Facing.NW;
            }
            // The upper bound of 202.5 lets +180 match, and AngleBetween's +360 shift also lets an
            // Atan2 result such as -170 match here as 190.
            if (AngleBetween(angle, 202.5f, 157.5f))
            {
                return Facing.WEST;
            }
            if (AngleBetween(angle, -157.5f, -202.5f))
            {
                return Facing.WEST;
            }
            if (AngleBetween(angle, -90, -157.5f))
            {
                return Facing.SW;
            }
            if (AngleBetween(angle, -22.5f, -90))
            {
                return Facing.SE;
            }

            // For Atan2 output this is reached only by a NaN angle, for example from NaN
            // coordinates, since every comparison with NaN is false.
            throw new ArgumentOutOfRangeException("Unhandled angle: " + angle);
        }

        //Calculate angle based on move direction
        // Used for determining the animation and facing based on the character's movement navigation
        public static Facing determine8WayDirection(Vector3 position, Vector3 destination)
        {
            float angle = Mathf.Atan2(destination.y - position.y, destination.x - position.x) * Mathf.Rad2Deg;
            return determine8WayDirection(angle);
        }

        // Determining facing - Used to calculate a mapObject's possible facings for animation resolution.
        public static Facing determine8WayDirection(float angle)
        {
            // Eight 45-degree slices centred on the compass points. Because AngleBetween also
            // tries angle ±360, inputs from about -562.5 to 562.5 are accepted, including the
            // 0..360 values of determineAngleFromFacing: 270 is tried as -90 and lands in SOUTH.
            if (AngleBetween(angle, 22.5f, -22.5f))
            {
                return Facing.EAST;
            }
            if (AngleBetween(angle, 67.5f, 22.5f))
            {
                return Facing.NE;
            }
            if (AngleBetween(angle, 112.5f, 67.5f))
            {
                return Facing.NORTH;
            }
            if (AngleBetween(angle, 157.5f, 112.5f))
            {
                return Facing.NW;
            }
            if (AngleBetween(angle, 202.5f, 157.5f))
            {
                return Facing.WEST;
            }
            if (AngleBetween(angle, -157.5f, -202.5f))
            {
                return Facing.WEST;
            }
            if (AngleBetween(angle, -112.5f, -157.5f))
            {
                return Facing.SW;
            }
            if (AngleBetween(angle, -67.5f, -112.5f))
            {
                return Facing.SOUTH;
            }
            if (AngleBetween(angle, -22.5f, -67.5f))
            {
                return Facing.SE;
            }

            // Thrown for NaN or for angles whose ±360 shifts all miss -202.5..202.5; for example,
            // 600 shifts only to 240.
            throw new ArgumentOutOfRangeException("Unhandled angle: " + angle);
        }

        // Used for determining the animation and facing based on the character's movement navigation
        public static Facing determine16WayDirection(Vector3 position, Vector3 target)
        {
             // Sixteen 22.5-degree slices centred on multiples of 22.5. For example, (0,0) to
             // (2,1) gives about 26.6 degrees, which falls in 11.25..33.75 and returns ENE.
             float  angle = Mathf.Atan2(target.y - position.y, target.x - position.x) * Mathf.Rad2Deg;

            if (AngleBetween(angle, 11.25f, -11.25f))
            {
                return Facing.EAST;
            }
            if (AngleBetween(angle, 33.75f, 11.25f))
            {
                return Facing.ENE;
            }
            if (AngleBetween(angle, 56.25f, 33.75f))
            {
                return Facing.NE;
            }
            if (AngleBetween(angle, 78.75f, 56.25f))
            {
                return Facing.NNE;
            }
            if (AngleBetween(angle, 101.25f, 78.75f))
            {
                return Facing.NORTH;
            }
            if (AngleBetween(angle, 123.75f, 101.25f))
            {
                return Facing.NNW;
            }
            if (AngleBetween(angle, 146.25f, 123.75f))
            {
                return Facing.NW;
            }
            if (AngleBetween(angle, 168.75f, 146.25f))
            {
                return Facing.WNW;
            }
            if (AngleBetween(angle, 191.25f, 168.75f))
            {
                return Facing.WEST;
            }
            if (AngleBetween(angle, -168.75f, -191.25f))
            {
                return Facing.WEST;
            }
            if (AngleBetween(angle, -146.25f, -168.75f))
            {
                return Facing.WSW;
            }
            if (AngleBetween(angle, -123.75f, -146.25f))
            {
                return Facing.SW;
            }
            if (AngleBetween(angle, -101.25f, -123.75f))
            {
                return Facing.SSW;
            }
            if (AngleBetween(angle, -78.75f, -101.25f))
            {
                return Facing.SOUTH;
            }
            if (AngleBetween(angle, -56.25f, -78.75f))
            {
                return Facing.SSE;
            }
            if (AngleBetween(angle, -33.75f, -56.25f))
            {
                return Facing.SE;
            }
            if (AngleBetween(angle, -11.25f, -33.75f))
            {
                return Facing.ESE;
            }

            throw new ArgumentOutOfRangeException("Unhandled angle: " + angle);
        }

        /// <summary>
        /// Returns each facing's slice centre in 0..360 counterclockwise from east, so SW gives 225
        /// rather than the -135 that Atan2 would produce.
        /// </summary>
        public static float determineAngleFromFacing(Facing facing)
        {
            switch (facing)
            {
                case Facing.ENE:    return 22.5f;
                case Facing.NE:     return 45f;
                case Facing.NNE:    return 67.5f;
                case Facing.NORTH:  return 90f;
                case Facing.NNW:    return 112.5f;
                case Facing.NW:     return 135f;
                case Facing.WNW:    return 157.5f;
                case Facing.WEST:   return 180f;
                case Facing.WSW:    return 202.5f;
                case Facing.SW:     return 225f;
                case Facing.SSW:    return 247.5f;
                case Facing.SOUTH:  return 270f;
                case Facing.SSE:    return 292.5f;
                case Facing.SE:     return 315f;
                case Facing.ESE:    return 337.5f;
                case Facing.EAST:   return 0f;
                case Facing.NONE:   throw new UnityException("Cannot convert " + facing + " to angle.");
            }
            // Any value not listed above falls through to 0, the same as EAST.
            return 0f;
        }

        /// <summary>
        /// The index equals determineAngleFromFacing divided by 22.5; for example, SOUTH is 270 /
        /// 22.5 = 12.
        /// </summary>
        public static int FacingTo16wayIndex(Facing facing)
        {
            switch (facing)
            {
                case Facing.ENE:    return 1;
                case Facing.NE:     return 2;
                case Facing.NNE:    return 3;
                case Facing.NORTH:  return 4;
                case Facing.NNW:    return 5;
                case Facing.NW:     return 6;
                case Facing.WNW:    return 7;
                case Facing.WEST:   return 8;
                case Facing.WSW:    return 9;
                case Facing.SW:     return 10;
                case Facing.SSW:    return 11;
                case Facing.SOUTH:  return 12;
                case Facing.SSE:    return 13;
                case Facing.SE:     return 14;
                case Facing.ESE:    return 15;
                case Facing.EAST:   return 0;
                case Facing.NONE:   throw new UnityException("Cannot convert " + facing + " to index.");
            }
            return 0;
        }

        public static Facing Index16wayToFacing(int index)
        {
            switch (index)
            {
                case 0:  return Facing.EAST;
                case 1:  return Facing.ENE;
                case 2:  return Facing.NE;
                case 3:  return Facing.NNE;
                case 4:  return Facing.NORTH;
                case 5:  return Facing.NNW;
                case 6:  return Facing.NW;
                case 7:  return Facing.WNW;
                case 8:  return Facing.WEST;
                case 9:  return Facing.WSW;
                case 10: return Facing.SW;
                case 11: return Facing.SSW;
                case 12: return Facing.SOUTH;
                case 13: return Facing.SSE;
                case 14: return Facing.SE;
                case 15: return Facing.ESE;
            }
            // Any index outside 0..15, including a negative one, throws here, so a rotated index
            // has to be brought into 0..15 before this call.
            throw new UnityException("Cannot convert " + index + " to 16 way facing.");
        }
        
        /// <summary>
        /// Inclusive at both ends. Trying angle, angle + 360 and angle - 360 lets sectors written
        /// across the ±180 seam match Atan2 results, and lets 0..360 inputs match sectors written
        /// in -180..180.
        /// </summary>
        private static bool AngleBetween(float angleInDegrees, float higher, float lower)
        {
            return (angleInDegrees >= lower && angleInDegrees <= higher)
                || (angleInDegrees + 360 >= lower && angleInDegrees + 360 <= higher) //fit the full range of arctan -360 - 360
                || (angleInDegrees - 360 >= lower && angleInDegrees - 360 <= higher);
        }

        /// <summary>
        /// NONE and any unlisted value yield "none" instead of throwing, unlike the angle and index
        /// conversions.
        /// </summary>
        public static string FacingToString(Facing face)
        {
            switch (face)
            {
                case Facing.WEST: return "west";
                case Facing.SW: return "sw";
                case Facing.SSW: return "ssw";
                case Facing.SOUTH: return "south";
                case Facing.SSE: return "sse";
                case Facing.SE: return "se";
                case Facing.ESE: return "ese";
                case Facing.EAST: return "east";
                case Facing.ENE: return "ene";
                case Facing.NE: return "ne";
                case Facing.NNE: return "nne";
                case Facing.NORTH: return "north";
                case Facing.NNW: return "nnw";
                case Facing.NW: return "nw";
                case Facing.WNW: return "wnw";
                case Facing.WSW: return "wsw";
            }
            return "none";
        }
    }
}
