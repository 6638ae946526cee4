/*
 * Shared helpers for the formation shapes: one shifts rows so they are centred on the pivot, the
 * other makes a random horizontal offset.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FormationHelper
    {
        public static void ApplyFormationCentering(ref List<Vector3> positions, float rowCount, float rowSpacing)
        {
            // Rows are laid out at z = 0, -s, -2s and so on, so shifting by half their total depth
            // centres them. For example, 3 rows at spacing 2 move up by 2. One row or none gives
            // no shift.
            float spacingOffset = Mathf.Max(0, (rowCount - 1) * rowSpacing / 2);
            // Offset all unit positions by their parent
            for (int i = 0; i < positions.Count; i++)
            {
                Vector3 pos = positions[i];
                pos.z += spacingOffset;
                positions[i] = pos;
            }
        }

        /// <summary>
        /// Returns a flat XZ offset with each axis drawn from -factor to factor. Y is always zero.
        /// </summary>
        public static Vector3 GetNoise(float factor)
        {
            return new Vector3(Random.Range(-factor, factor), 0, Random.Range(-factor, factor));
        }
    }
