/*
 * Builds a V shape: one unit at the tip, then two units per row that spread apart by one spacing
 * per row. The rows can optionally be centred on the pivot along Z.
 */
using System.Collections.Generic;
using UnityEngine;

public struct ConeFormation : IFormation
    {
        private float spacing;
        private bool pivotInMiddle;

        public ConeFormation(float spacing, bool pivotInMiddle = true)
        {
            this.spacing = spacing;
            this.pivotInMiddle = pivotInMiddle;
        }

        public List<Vector3> GetPositions(int unitCount)
        {
            List<Vector3> positions = new List<Vector3>();
            float startX = 0;

            float posX, posZ;
            int row = 0;
            while (positions.Count < unitCount)
            {
                // Row r has its left unit at startX and its right unit one spacing per row to the
                // right of it. Row 0 has only the tip unit.
                int currRow = row + 1;
                // Left side
                posX = 0 * spacing + startX;
                posZ = row * (spacing);
                positions.Add(new Vector3(posX, 0, -posZ));
                // Right side
                if (positions.Count < unitCount && currRow > 1)
                {
                    posX = ((currRow - 1) * spacing) + startX;
                    posZ = row * (spacing);
                    positions.Add(new Vector3(posX, 0, -posZ));
                }

                // Moving the start half a spacing left on each row keeps both arms symmetric about
                // x = 0. With spacing 2 and 5 units: (0,0), then (-1,-2),(1,-2), then
                // (-2,-4),(2,-4).
                startX -= (spacing / 2);
                row++;
            }

            // row is now the number of rows used. In the example above that is 3, so Z shifts by 2
            // and the rows sit at 2, 0 and -2.
            if (pivotInMiddle)
                FormationHelper.ApplyFormationCentering(ref positions, row, spacing);

            return positions;
        }
    }
