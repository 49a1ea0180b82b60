/*
 * Evaluates quadratic and cubic Bézier curves and approximates their lengths by summing chords
 * between evenly spaced samples. It also applies text modifiers such as "*2" to a float and
 * compares two longs using an operator string. ApplyModifier and Compare report bad input through
 * Debug.LogError and then return the original value or false instead of throwing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace GarleVel.Utils
{
    public class MathHelperUtils
    {
        /// <summary>
        /// t must lie in 0..1 inclusive. The nested form is two rounds of linear interpolation,
        /// equal to u²p1 + 2ut·p2 + t²p3; for example, t = 0.5 gives 0.25·p1 + 0.5·p2 + 0.25·p3.
        /// </summary>
        static public Vector3 QuadraticBezierCurve(Vector3 point1, Vector3 point2, Vector3 point3, float t)
        {
            if (t < 0f || t > 1f)
            {
                throw new ArgumentOutOfRangeException("t", t, "Parameter should be between (0,1)");
            }
            float u = 1f - t;
            Vector3 curve = u * (u * point1 + t * point2) + t * (u * point2 + t * point3);
            return curve;
        }

        /// <summary>
        /// This is the derivative with respect to t: 2(p2 - p1) at t = 0 and 2(p3 - p2) at t = 1.
        /// It is a speed vector, not a unit direction.
        /// </summary>
        static public Vector3 QuadraticBezierCurveTangent(Vector3 point1, Vector3 point2, Vector3 point3, float t)
        {
            if (t < 0f || t > 1f)
            {
                throw new ArgumentOutOfRangeException("t", t, "Parameter should be between (0,1)");
            }
            float u = 1f - t;
            Vector3 tangent = 2f * u * (point2 - point1) + 2f * t * (point3 - point2);
            return tangent;
        }

        /// <summary>
        /// Sums straight chords between subdivisions + 1 samples, so the result is at most the true
        /// arc length. The i = 0 sample equals point1 and adds nothing. A subdivisions value of 0
        /// computes 0/0 = NaN, which passes the t check and yields a NaN length; negative values
        /// skip the loop and return 0.
        /// </summary>
        static public float QuadraticBezierCurveLength(Vector3 point1, Vector3 point2, Vector3 point3, int subdivisions = 10)
        {
            float length = 0;
            Vector3 prevPosition = point1;

            for (int i = 0; i <= subdivisions; i++)
            {
                Vector3 currPosition = QuadraticBezierCurve(point1, point2, point3, (float)i / (float)subdivisions);
                length += (currPosition - prevPosition).magnitude;
                prevPosition = currPosition;
            }

            return length;
        }

        /// <summary>
        /// angle1 and angle2 are offsets, not positions: the inner control points are point1 +
        /// angle1 and point2 + angle2. The curve leaves point1 moving along angle1 and arrives at
        /// point2 moving along -angle2; t = 0 gives point1 and t = 1 gives point2.
        /// </summary>
        static public Vector3 CubicBezierCurve(Vector3 point1, Vector3 angle1, Vector3 point2, Vector3 angle2, float t)
        {
            if (t < 0f || t > 1f)
            {
                throw new ArgumentOutOfRangeException("t", t, "Parameter should be between (0,1)");
            }

            Vector3 angle1Point = point1 + angle1;
            Vector3 angle2Point = point2 + angle2;

            float u = 1f - t;
            Vector3 curve = u * u * u * point1
                    + 3f * (u * u) * t * angle1Point
                    + 3f * u * (t * t) * angle2Point
                    + t * t * t * point2;

            return curve;

        }

        /// <summary>
        /// The loop starts at i = 1 because point1 is already the t = 0 sample; a subdivisions
        /// value of 0 or less returns 0.
        /// </summary>
        static public float CubicBezierLength(Vector3 point1, Vector3 angle1, Vector3 point2, Vector3 angle2, int subdivisions = 10)
        {
            float length = 0;

            Vector3 prevPosition = point1;

            for (int i = 1; i <= subdivisions; i++)
            {
                Vector3 currPosition = CubicBezierCurve(point1, angle1, point2, angle2, (float) i / (float) subdivisions);
                length += (currPosition - prevPosition).magnitude;
                prevPosition = currPosition;
            }

            return length;
        }

        /// <summary>
        /// modifier is an operator character followed by a float: "*2" doubles, "-2.5" turns 10
        /// into 7.5, and "=4" replaces the value with 4. A null modifier throws on Length.
        /// </summary>
        public static float ApplyModifier(float originalValue, string modifier)
        {
            if (modifier.Length < 2)
            {
                Debug.LogError("Invalid format. Must be float prefixed with an operator. E.g. \"*2\"");
                return originalValue;
            }

            float modifierValue;
            // float.TryParse uses the current culture, so the decimal separator in modifier must
            // match that culture.
            if (!float.TryParse(modifier.Substring(1), out modifierValue))
            {
                Debug.LogError("Invalid format. Must be float prefixed with an operator. E.g. \"*2\"");
                return originalValue;
            }

            switch (modifier[0])
            {
                case '+':
                    return originalValue + modifierValue;
                case '-':
                    return originalValue - modifierValue;
                // This is float division: "/0" yields infinity, or NaN for 0 / 0, rather than
                // throwing.
                case '/':
                    return originalValue / modifierValue;
                case '*':
                    return originalValue * modifierValue;
                case '=':
                    return modifierValue;
                default:
                    Debug.LogError("Unknown operator " + modifier[0]);
                    return originalValue;
            }
        }

        /// <summary>
        /// Maps operator text to a case number; the map is built on the first call with a non-null
        /// operator and reused afterwards.
        /// </summary>
        private static Dictionary<string, int> modifierMap;

        public static bool Compare(long firstValue, string comparisonOperator, long secondValue)
        {
            if (comparisonOperator != null)
            {
                if (modifierMap == null)
                {
                    modifierMap = new Dictionary<string, int>(6);

                    modifierMap.Add(">=", 0);
                    modifierMap.Add("<=", 1);
                    modifierMap.Add(">", 2);
                    modifierMap.Add("<", 3);
                    // Both "=" and "==" select equality.
                    modifierMap.Add("=", 4);
                    modifierMap.Add("==", 4);
                }

                int value;

                if (modifierMap.TryGetValue(comparisonOperator, out value))
                {
                    switch (value)
                    {
                        case 0:
                            return firstValue >= secondValue;
                        case 1:
                            return firstValue <= secondValue;
                        case 2:
                            return firstValue > secondValue;
                        case 3:
                            return firstValue < secondValue;
                        case 4:
                            return firstValue == secondValue;
                    }
                }
            }

            // Reached for a null operator or any text not in the map, such as "!=" or ">= " with a
            // trailing space; the comparison then counts as false.
            Debug.LogError("Not implemented for comparison operator: " + comparisonOperator);

            return false;
        }
    }
}
