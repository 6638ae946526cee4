/*
 * Turns a formation's local offsets into world positions around a target. GetPositions finds the
 * units' centre of mass, faces the formation from there toward the target, and returns the
 * positions with that facing angle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FormationPositioner
    {
        public static List<Vector3> GetAlignedPositions(int unitCount, IFormation formation, Vector3 targetPosition, float targetAngle)
        {
            // Offsets are placed at the target, then rotated about it around the Y axis. The local
            // +Z axis ends up pointing along the facing angle.
            List<Vector3> positions = formation.GetPositions(unitCount);
            Vector3 angleVector = new Vector3(0, targetAngle, 0);
            return positions.ConvertAll(pos => RotatePointAroundPivot(targetPosition + pos, targetPosition, angleVector));
        }

        public static UnitsFormationPositions GetPositions(List<Vector3> currentPositions, IFormation formation, Vector3 targetPosition, float rotationThreshold = 4)
        {
            // No units gives a warning and an empty result with angle 0.
            if (currentPositions.Count == 0)
            {
                Debug.LogWarning("Cannot generate formation for an empty game object list.");
                return new UnitsFormationPositions(new List<Vector3>(), 0);
            }

            // Find the center of mass for our units
            Vector3 sum = default;
            foreach (Vector3 pos in currentPositions)
                sum += pos;
            // The centre of mass is the plain average of the unit positions.
            Vector3 centerOfMass = sum / currentPositions.Count;

            // Get average direction to the target
            Vector3 deltaToTarget = targetPosition - centerOfMass;
            float targetAngle = 0;
            // Targets within the threshold distance keep angle 0, which is world +Z. Otherwise
            // Atan2(x, z) gives the heading in degrees; for example, a delta of (1,0,1) gives 45.
            if (deltaToTarget.magnitude > rotationThreshold)
                targetAngle = Mathf.Atan2(deltaToTarget.x, deltaToTarget.z) * Mathf.Rad2Deg;

            return new UnitsFormationPositions(GetAlignedPositions(currentPositions.Count, formation, targetPosition, targetAngle), targetAngle);
        }

        static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            // Moves the point into pivot-relative space, rotates it there, and moves it back.
            return (Quaternion.Euler(angles) * (point - pivot)) + pivot;
        }
    }

    /// <summary>
    /// Pairs the world positions with the facing angle in degrees that was used to produce them.
    /// </summary>
    public struct UnitsFormationPositions
    {
        public List<Vector3> UnitPositions;
        public float FacingAngle;
        public UnitsFormationPositions(List<Vector3> unitPositions, float finalRotation)
        {
            this.UnitPositions = unitPositions;
            this.FacingAngle = finalRotation;
        }
    }
