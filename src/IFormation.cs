/*
 * Defines the contract every formation shape implements.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IFormation
    {
        /// <summary>
        /// Returns offsets relative to a pivot at the origin, one per unit, with rows extending
        /// toward -Z.
        /// </summary>
        List<Vector3> GetPositions(int unitCount);
    }
