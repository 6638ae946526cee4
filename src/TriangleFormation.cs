/*
 * Stacks rows of 1, 2, 3 and so on units toward -Z, forming a triangle centred on x = 0. The last
 * row can be centred if it is short, and the whole shape can be centred along Z.
 */
using System.Collections.Generic;
using UnityEngine;

public struct TriangleFormation : IFormation
    {
        private float spacing;
        private bool centerUnits;
        private bool pivotInMiddle;

        public TriangleFormation(float spacing, bool centerUnits = true, bool pivotInMiddle = false)
        {
            this.spacing = spacing;
            this.centerUnits = centerUnits;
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
                // units is the count placed before this row starts, so the check below can tell
                // whether this row will be short.
                int itemsInCurrentRow = row + 1;
                int units = positions.Count;
                for (int i = 0; i < itemsInCurrentRow; i++)
                {
                    posX = i * spacing + startX;
                    posZ = row * (spacing);
                    // A short last row shifts right by half its missing slots. With spacing 2 and
                    // 5 units, row 2 has 1 slot missing, so its units move from -2 and 0 to -1 and
                    // 1.
                    if (centerUnits && row != 0 && (units + itemsInCurrentRow > unitCount))
                    {
                        int extraUnits = units + itemsInCurrentRow - unitCount;
                        posX += ((extraUnits / 2f) * spacing);
                    }
                    positions.Add(new Vector3(posX, 0, -posZ));
                    if (positions.Count >= unitCount)
                        break;
                }

                // Each longer row starts half a spacing further left, which keeps every row
                // centred on x = 0.
                startX -= (spacing / 2);
                row++;
            }

            // row counts every started row, including a partial last one, so the shift matches the
            // depth actually used.
            if (pivotInMiddle)
                FormationHelper.ApplyFormationCentering(ref positions, row, spacing);

            return positions;
        }
    }
