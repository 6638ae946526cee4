/*
 * Places units in a single row along X, centred on the pivot.
 */
using System.Collections.Generic;
using UnityEngine;

public struct LineFormation : IFormation
    {
        private float spacing;

        public LineFormation(float spacing)
        {
            this.spacing = spacing;
        }
        public List<Vector3> GetPositions(int unitCount)
        {
            List<Vector3> positions = new List<Vector3>();
            // Half the row's width centres it. For example, 3 units at spacing 2 give an offset of
            // 2 and x values of -2, 0 and 2.
            float middleOffset = ((unitCount - 1) * spacing) / 2f;
            for (int i = 0; i < unitCount; i++)
            {
                positions.Add(new Vector3((i * (spacing)) - middleOffset, 0, 0));
            }

            return positions;
        }
    }
