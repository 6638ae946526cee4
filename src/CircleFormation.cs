/*
 * Spaces units evenly around a full circle or an arc, choosing the radius so that neighbours sit
 * exactly spacing apart.
 */
using System.Collections.Generic;
using UnityEngine;

public struct CircleFormation : IFormation
    {
        private float spacing;
        private float circleAngle;

        public CircleFormation(float spacing, float circleAngle = 360)
        {
            this.spacing = spacing;
            // Angles outside 0 to 360 degrees are clamped into that range.
            this.circleAngle = Mathf.Clamp(circleAngle, 0f, 360f);
        }

        public List<Vector3> GetPositions(int unitCount)
        {
            // A single unit, or zero units, gets one position at the origin.
            if (unitCount <= 1)
                return new List<Vector3>() { Vector3.zero };

            List<Vector3> positions = new List<Vector3>();

            float posX, posZ = 0f;
            float arc = 0;
            // A closed circle has as many gaps as units; an arc has one fewer, so both of its ends are taken.
            float angleBetweenUnits = circleAngle / (circleAngle < 360 ? unitCount - 1 : unitCount);
            float halfAngle = angleBetweenUnits / 2f;
            // The chord between neighbours is 2r·sin(half angle), so this radius makes each chord
            // equal to spacing. For example, 4 units over 360 degrees are 90 degrees apart; with
            // spacing 2 the radius is 1/sin45° ≈ 1.414, and (1.414,0,0) to (0,0,1.414) is 2 apart.
            float perfectRadius = spacing / 2 / Mathf.Sin(halfAngle * Mathf.Deg2Rad);

            // Plot out a circle based on the units we have
            for (int i = 0; i < unitCount; i++)
            {
                posX = Mathf.Cos(Mathf.Deg2Rad * arc) * perfectRadius;
                posZ = Mathf.Sin(Mathf.Deg2Rad * arc) * perfectRadius;
                positions.Add(new Vector3(posX, 0, posZ));

                arc += angleBetweenUnits;
            }

            return positions;
        }
    }
