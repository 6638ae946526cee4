/*
 * Fills rows of ColumnCount units one after another toward -Z. The last row can be centred if it
 * is short, and the block can optionally be centred on the pivot along Z.
 */
using System.Collections.Generic;
using UnityEngine;

public struct RectangleFormation : IFormation
    {
        public int ColumnCount { readonly get; private set; }
        private float spacing;
        private bool centerUnits;
        private bool pivotInMiddle;

        public RectangleFormation(int columnCount, float spacing, bool centerUnits = true, bool pivotInMiddle = false)
        {
            ColumnCount = columnCount;
            this.spacing = spacing;
            this.centerUnits = centerUnits;
            this.pivotInMiddle = pivotInMiddle;
        }

        public List<Vector3> GetPositions(int unitCount)
        {
            List<Vector3> positions = new List<Vector3>();
            // With fewer units than columns, the first row is centred on the units actually
            // present rather than on ColumnCount.
            int totalColumns = Mathf.Min(ColumnCount, unitCount);
            float middleOffset = ((totalColumns - 1) * spacing) / 2f;
            // Returning here also keeps the division and modulo below from running with a
            // ColumnCount of zero.
            if (totalColumns == 0)
                return new List<Vector3>();

            // Ceiling of units over columns. For example, 6 units in 4 columns give 1 + 1 = 2
            // rows.
            float rowCount = unitCount / ColumnCount + ((unitCount % ColumnCount > 0) ? 1 : 0);

            float posX, posZ;
            int row = 0, unitsOnRow;
            while (positions.Count < unitCount)
            {
                unitsOnRow = row * ColumnCount;
                // A short last row reduces the offset by half its empty slots. With 4 columns, 6
                // units and spacing 2, the offset drops from 3 to 1, so the two remaining units
                // sit at -1 and 1.
                if (centerUnits && row != 0 && (unitsOnRow + ColumnCount > unitCount))
                {
                    int extraUnits = unitsOnRow + ColumnCount - unitCount;
                    middleOffset -= ((extraUnits / 2f) * spacing);
                }
                for (float col = 0; col < ColumnCount; col++)
                {
                    // When the slots run out partway through a row, the method finishes and
                    // returns from inside the loop.
                    if (unitsOnRow + col < unitCount)
                    {
                        posX = ((col * spacing)) - middleOffset;
                        posZ = row * spacing;
                        Vector3 rowOffset = new Vector3(posX, 0, -posZ);
                        positions.Add(rowOffset);
                    }
                    else
                    {
                        // cant add any more rows, were done
                        if (pivotInMiddle)
                            FormationHelper.ApplyFormationCentering(ref positions, rowCount, spacing);


                        return positions;
                    }
                }
                row++;
            }
            if (pivotInMiddle)
                FormationHelper.ApplyFormationCentering(ref positions, rowCount, spacing);

            return positions;
        }
    }
