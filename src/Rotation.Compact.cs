/*
 * Rotates 3D points, given as three-element double arrays, about an axis through a point, and
 * measures angles between vectors and plane normals. The public rotation methods turn their inputs
 * into a unit axis, move the point so the axis passes through the origin, apply getRotated, and
 * move it back. getNormal, getAngleBetweenNormal and getSigned combine to give an angle whose sign
 * depends on which side of a plane a direction points. Angles are in radians, and getRad and
 * getDeg convert to and from degrees.
 */
using System;

namespace CarbApp
{
    class Rotation
    {
        public static double[] getNewPoint( double[] pta, double[] ptb, double theta, double[] pt) {
            // The axis runs from ptb to pta. If the two points are equal, nDis is zero and the
            // axis becomes NaN.
            double[] normal = new double[] { pta[0] - ptb[0], pta[1] - ptb[1], pta[2] - ptb[2] };
            double nDis = Math.Sqrt(Math.Pow(normal[0], 2) + Math.Pow(normal[1], 2) + Math.Pow(normal[2], 2));
            normal[0] = normal[0] / nDis;
            normal[1] = normal[1] / nDis;
            normal[2] = normal[2] / nDis;

            // This shifts pt in place, so after the call the caller's array holds the point
            // relative to pta, not the original point.
            pt[0] -= pta[0];
            pt[1] -= pta[1];
            pt[2] -= pta[2];

            double[] newPt = getRotated(normal, pt, theta);

            newPt[0] += pta[0];
            newPt[1] += pta[1];
            newPt[2] += pta[2];

            return newPt;
        }

        public static double[] getNewPointFromNormal(double[] pta, double[] normal, double theta, double[] pt)
        {
            // The axis becomes pta minus ptb, which is minus three times normal. After
            // normalising, the rotation is therefore about the reversed normal.
            double[] ptb = new double[] { pta[0] + 3 * normal[0], pta[1] + 3 * normal[1], pta[2] + 3 * normal[2] };
            return getNewPoint(pta, ptb, theta, pt); 
        }

        /// <summary>
        /// Applies the Rodrigues rotation matrix, which needs vector to be a unit vector. For
        /// example, axis (0,0,1), theta π/2 and pt (1,0,0) give (0,1,0).
        /// </summary>
        private static double[] getRotated(double[] vector, double[] pt, double theta) {
            double[] newPt = new double[3];

            double cosTheta = Math.Cos(theta);
            double sinTheta = Math.Sin(theta);

            newPt[0] += (cosTheta + (1 - cosTheta) * vector[0] * vector[0]) * pt[0];
            newPt[0] += ((1 - cosTheta) * vector[0] * vector[1] - vector[2] * sinTheta) * pt[1];
            newPt[0] += ((1 - cosTheta) * vector[0] * vector[2] + vector[1] * sinTheta) * pt[2];

            newPt[1] += ((1 - cosTheta) * vector[0] * vector[1] + vector[2] * sinTheta) * pt[0];
            newPt[1] += (cosTheta + (1 - cosTheta) * vector[1] * vector[1]) * pt[1];
            newPt[1] += ((1 - cosTheta) * vector[1] * vector[2] - vector[0] * sinTheta) * pt[2];

            newPt[2] += ((1 - cosTheta) * vector[0] * vector[2] - vector[1] * sinTheta) * pt[0];
            newPt[2] += ((1 - cosTheta) * vector[1] * vector[2] + vector[0] * sinTheta) * pt[1];
            newPt[2] += (cosTheta + (1 - cosTheta) * vector[2] * vector[2]) * pt[2];

            return newPt;
        }

        public static double getAngleBetweenVector(double[] pt1, double[] pt2, double[] pt3) {
            double[] vector1 = new double[] { pt1[0] - pt2[0], pt1[1] - pt2[1], pt1[2] - pt2[2] };
            // Both vectors point back along the chain pt3 to pt2 to pt1, so three points on a
            // straight line give 0 rather than π.
            double[] vector2 = new double[] { pt2[0] - pt3[0], pt2[1] - pt3[1], pt2[2] - pt3[2] };
            double angle = getAngleBetweenNormal(vector1, vector2);

            // Prevent div by zero
            if (angle == 0) {
                angle = 0.0001;
            }

            return angle;
        }

        public static double[] getNormal(double[] point1, double[] point2, double[] point3) {
            double[] normal = new double[3];

            // The result equals the cross product (point2−point1)×(point3−point1). It is not
            // normalised, and its length is twice the triangle's area.
            normal[0] = point1[1] * (point2[2] - point3[2]) +
                        point2[1] * (point3[2] - point1[2]) +
                        point3[1] * (point1[2] - point2[2]);

            normal[1] = point1[2] * (point2[0] - point3[0]) +
                        point2[2] * (point3[0] - point1[0]) +
                        point3[2] * (point1[0] - point2[0]);

            normal[2] = point1[0] * (point2[1] - point3[1]) +
                        point2[0] * (point3[1] - point1[1]) +
                        point3[0] * (point1[1] - point2[1]);

            // Prevent div by zero
            if (normal[0] == 0 && normal[1] == 0 && normal[2] == 0)
            {
                normal[0] = 0.0001;
                normal[1] = 0.0001;
                normal[2] = 0.0001;
            }

            return normal;
        }

        public static double getAngleBetweenNormal(double[] normal1, double[] normal2)
        {
            double Numerator = (normal1[0] * normal2[0]) + (normal1[1] * normal2[1]) + (normal1[2] * normal2[2]);
            double Divisor1 = Math.Sqrt(Math.Pow(normal1[0], 2) + Math.Pow(normal1[1], 2) + Math.Pow(normal1[2], 2));
            double Divisor2 = Math.Sqrt(Math.Pow(normal2[0], 2) + Math.Pow(normal2[1], 2) + Math.Pow(normal2[2], 2));
            double Divisor = Divisor1 * Divisor2;
            double Quotient = Numerator / Divisor;

            // Rounding can push the cosine slightly outside [−1, 1], where Math.Acos returns NaN.
            // The result lies in [0, π].
            if (Quotient < -1)
            {
                Quotient = -1;
            }
            if (Quotient > 1)
            {
                Quotient = 1;
            }

            return Math.Acos(Quotient);
        }

        public static double getSigned(double angle, double[] normal2, double[] point1, double[] point2)
        {
            double[] vector = new double[] { point2[0] - point1[0], point2[1] - point1[1], point2[2] - point1[2] }; 
            double signing = (normal2[0] * vector[0]) + (normal2[1] * vector[1]) + (normal2[2] * vector[2]);
            
            // A dot product of exactly zero keeps the angle positive.
            if (signing < 0)
            {
                angle = -angle;
            }

            return angle;
        }

        public static double getRad(double degree)
        {
            return Math.PI * degree / 180;
        }

        public static double getDeg(double radian)
        {
            return (180 / Math.PI) * radian;
        }

        public static double[] getAppendAngles(int counter)
        {
            // For counter 19 this gives 21, and the results step by 20 from 1 up to 341. A
            // negative counter gives a negative remainder, so −1 yields −19.
            return new double[] { counter % 18 * 20 + 1, 1, counter % 18 * 20 + 1 };
        }
    }
}
