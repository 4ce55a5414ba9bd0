/*
 * Averages the positions, forward directions or rotations of a list of GameObjects. An empty list
 * yields NaN vectors, or for rotations the all-zero quaternion the loop starts from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    public class TransformUtil
    {
        public static Vector3 AveragePosition(List<GameObject> objectList)
        {
            Vector3 calculatedPosition = Vector3.zero;
            for (int i = 0; i < objectList.Count; i++)
            {
                calculatedPosition += objectList[i].transform.position;
            }
            return calculatedPosition / objectList.Count;
        }

        /// <summary>
        /// The mean is not normalized: two objects facing opposite ways average to the zero vector.
        /// </summary>
        public static Vector3 AverageForwardVector(List<GameObject> objectList)
        {
            Vector3 calculatedUpVector = Vector3.zero;
            for (int i = 0; i < objectList.Count; i++)
            {
                calculatedUpVector += objectList[i].transform.forward;
            }
            return calculatedUpVector / objectList.Count;
        }

        public static Quaternion AverageRotation(List<GameObject> objectList)
        {
            Quaternion calculatedRotation = new Quaternion(0, 0, 0, 0);
            for (int i = 0; i < objectList.Count; i++)
            {
                // The weight 1/(i+1) keeps a running mean: the first rotation is taken whole, the
                // second is blended halfway, and the third by a third.
                calculatedRotation = Quaternion.Slerp(calculatedRotation, objectList[i].transform.rotation, 1f / (i + 1f));
            }
            return calculatedRotation;
        }
    }
}
