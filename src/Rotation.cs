/*
 * Rotates points about an axis, builds plane normals from three points, measures angles between
 * vectors and signs them into dihedrals, and converts between degrees and radians. getNewPoint
 * moves the point so the axis passes through the origin, applies getRotated's axis-angle matrix,
 * and moves it back. getNormal and getAngleBetweenVector replace exactly degenerate results with
 * small nonzero values, so later length divisions never see zero.
 */
using System;

namespace CarbApp
{
    class Rotation
    {
        public Rotation()
        {
        }
        /// <summary>
        /// The axis direction is pta - ptb. The result is a new array, but the caller's pt array is
        /// shifted by -pta in place and is not restored.
        /// </summary>
        public static double[] getNewPoint(double[] pta, double[] ptb, double theta, double[] pt)
        {
            //This function rotates a point pt theta degrees about the axis pta-ptb
            //pta: first point on the rotation axis
            //ptb: second point on the rotation axis
            //pt: point that will be rotated
            //theta: angle toward which the pt will be rotated in radians
            Double[] normXYZ = new Double[3];
            normXYZ[0] = pta[0] - ptb[0];
            normXYZ[1] = pta[1] - ptb[1];
            normXYZ[2] = pta[2] - ptb[2];
            //normalizing
            Double lengthVector = Math.Sqrt(Math.Pow(normXYZ[0], 2) + Math.Pow(normXYZ[1], 2) + Math.Pow(normXYZ[2], 2));
            // getRotated needs a unit axis. If pta and ptb coincide, the length is zero and every
            // coordinate becomes NaN.
            normXYZ[0] = normXYZ[0] / lengthVector;
            normXYZ[1] = normXYZ[1] / lengthVector;
            normXYZ[2] = normXYZ[2] / lengthVector;
            // The matrix only rotates about axes through the origin, so pt is moved by -pta first
            // and the result is moved back below.
            pt[0] = pt[0] - pta[0];
            pt[1] = pt[1] - pta[1];
            pt[2] = pt[2] - pta[2];
            Double[] pt2 = getRotated(normXYZ, pt, theta);
            pt2[0] = pt2[0] + pta[0];
            pt2[1] = pt2[1] + pta[1];
            pt2[2] = pt2[2] + pta[2];
            //return the rotated point
            return pt2;
        }

        public static Double[] getNewPointFromNormal(Double[] pta, Double[] normal, Double theta, Double[] pt) {
            //This function rotates a point pt theta degrees about the axis along pta and the given normal 
            //pta: first point on the rotation axis
            //normal: direction of the rotation axis
            //pt: point that will be rotated
            //theta: angle toward which the pt will be rotated in radians
            Double[] ptb = new Double[3];
            // The factor 3 cancels when getNewPoint normalises the axis. getNewPoint uses pta -
            // ptb, which points opposite to normal, so a positive theta turns against the
            // right-hand rule about normal.
            ptb[0] = pta[0] + 3.0 * normal[0];
            ptb[1] = pta[1] + 3.0 * normal[1];
            ptb[2] = pta[2] + 3.0 * normal[2];
            Double[] newXYZ = getNewPoint(pta, ptb, theta, pt);
            return newXYZ;
        }
        /// <summary>
        /// Applies the Rodrigues axis-angle matrix, right-handed about a unit-length vector, to pt
        /// and returns a new array. Example: vector (0,0,1), theta pi/2 and pt (1,0,0) give done =
        /// (0,1,0).
        /// </summary>
        private static Double[] getRotated(Double[] vector, Double[] pt, Double theta)
        {
            //This function sets the rotation matrix and rotations the given point
            //vector: the rotation axis
            //pt: point that will be rotated
            //theta: angle toward which the pt will be rotated in radians
            Double[] done = new Double[3];
            Double costheta = Math.Cos(theta);
            Double sintheta = Math.Sin(theta);

            //setting the rotation matrix
            done[0] += (costheta + (1 - costheta) * vector[0] * vector[0]) * pt[0];
            done[0] += ((1 - costheta) * vector[0] * vector[1] - vector[2] * sintheta) * pt[1];
            done[0] += ((1 - costheta) * vector[0] * vector[2] + vector[1] * sintheta) * pt[2];
            done[1] += ((1 - costheta) * vector[0] * vector[1] + vector[2] * sintheta) * pt[0];
            done[1] += (costheta + (1 - costheta) * vector[1] * vector[1]) * pt[1];
            done[1] += ((1 - costheta) * vector[1] * vector[2] - vector[0] * sintheta) * pt[2];
            done[2] += ((1 - costheta) * vector[0] * vector[2] - vector[1] * sintheta) * pt[0];
            done[2] += ((1 - costheta) * vector[1] * vector[2] + vector[0] * sintheta) * pt[1];
            done[2] += (costheta + (1 - costheta) * vector[2] * vector[2]) * pt[2];

            //rotating the given point
            return done;
        }

        /// <summary>
        /// The first vector runs from pt2 to pt1 and the second from pt3 to pt2. The result is
        /// therefore pi minus the interior angle at pt2: a straight chain gives 0 and a right angle
        /// gives pi/2.
        /// </summary>
        public static Double getAngleBetweenVector(Double[] pt1, Double[] pt2, Double[] pt3)
        {
            //This function calculates the bending angle (angle = pi - bending angle) ie pt1--pt2--pt3 in rad 

            Double[] pt2_pt1 = new Double[3];
            Double[] pt2_pt3 = new Double[3];
            Double angle = 0;

            //creating vectors which will be used 
            pt2_pt1[0] = pt1[0] - pt2[0];
            pt2_pt1[1] = pt1[1] - pt2[1];
            pt2_pt1[2] = pt1[2] - pt2[2];

            pt2_pt3[0] = pt2[0] - pt3[0];
            pt2_pt3[1] = pt2[1] - pt3[1];
            pt2_pt3[2] = pt2[2] - pt3[2];

            //getting the angle between vectors
            angle = getAngleBetweenNormal(pt2_pt1, pt2_pt3);

            // An exact zero is nudged to 0.0001, so callers never receive a zero bending angle.
            if (angle == 0)
            {
                angle = 0.0001;
            }
            return angle;
        }

        /// <summary>
        /// The expansion equals the unnormalised cross product (point2 - point1) x (point3 -
        /// point1). Example: (0,0,0), (1,0,0), (0,1,0) gives (0,0,1); swapping any two points flips
        /// the sign.
        /// </summary>
        public static Double[] getNormal(Double[] point1, Double[] point2, Double[] point3)
        {
            //This function calculates the normal of the plane defined by the given three points
            Double[] normal = new Double[3];
            //Calculated ather than using cross product in order to be able to maintain the defined sign
            normal[0] = point1[1] * (point2[2] - point3[2]) + point2[1] * (point3[2] - point1[2]) + point3[1] * (point1[2] - point2[2]);
            normal[1] = point1[2] * (point2[0] - point3[0]) + point2[2] * (point3[0] - point1[0]) + point3[2] * (point1[0] - point2[0]);
            normal[2] = point1[0] * (point2[1] - point3[1]) + point2[0] * (point3[1] - point1[1]) + point3[0] * (point1[1] - point2[1]);
            // Collinear points give a zero vector, which is replaced so that later normalisation
            // does not divide by zero.
            if (normal[0] == 0 && normal[1] == 0 && normal[2] == 0)
            {
                normal[0] = 0.0001;
                normal[1] = 0.0001;
                normal[2] = 0.0001;
            }
            return normal;
        }

        public static Double getAngleBetweenNormal(Double[] normal1, Double[] normal2)
        {
            //This function calculates the angle in rad between two normals with range [0, pi].
            Double angle = 0;

            //to get cos theta
            Double cos = normal1[0] * normal2[0] + normal1[1] * normal2[1] + normal1[2] * normal2[2];
            // Dividing by both lengths lets the inputs be unnormalised, such as raw getNormal
            // output.
            Double length1 = Math.Sqrt(Math.Pow(normal1[0], 2) + Math.Pow(normal1[1], 2) + Math.Pow(normal1[2], 2));
            Double length2 = Math.Sqrt(Math.Pow(normal2[0], 2) + Math.Pow(normal2[1], 2) + Math.Pow(normal2[2], 2));
            Double length = length1 * length2;
            Double costheta = cos / length;

            // Rounding can push the ratio slightly past ±1, where Math.Acos returns NaN, so it is
            // clamped.
            if (costheta < -1)
            {
                costheta = -1;
            }
            else if (costheta > 1)
            {
                costheta = 1;
            }

            //getting the angle between normals
            angle = Math.Acos(costheta);
            return angle;
        }

        public static Double getSigned(Double angle, Double[] normal2, Double[] point1, Double[] point2)
        {
            //This function changes the sign of the input angle based on the input points (1 and 2)
            Double[] temp = new Double[3];

            //to determine the sign
            temp[0] = point2[0] - point1[0];
            temp[1] = point2[1] - point1[1];
            temp[2] = point2[2] - point1[2];

            // The dot product of normal2 with point2 - point1 sets the sign. A zero product leaves
            // the angle positive.
            Double sign = normal2[0] * temp[0] + normal2[1] * temp[1] + normal2[2] * temp[2];
            if (sign < 0)
            {
                //setting the sign
                angle = -angle;
            }
            return angle;
        }

        public static Double getRad(Double degree)
        {
            //This function converts degree to radian
            return Math.PI * degree / 180;
        }

        public static Double getDeg(Double radian)
        {
            //This function converts radian to degree
            return (180 / Math.PI) * radian;
        }

        /// <summary>
        /// The counter steps the first and last values through 1, 21, ..., 341 and repeats every 18
        /// calls, since 18 steps of 20 span 360. Example: counter 20 gives 20 % 18 = 2, so 41. The
        /// middle value is always 1.0.
        /// </summary>
        public static Double[] getAppendAngles(Int32 counter)
        {
            Double[] append = new Double[3];
            //default is for glycosidic linkage (phi psi)
            append[0] = ((counter % 18) * 20) + 1;
            append[1] = 1.0;
            append[2] = ((counter % 18) * 20) + 1;
            return append;
        }



    }
}
