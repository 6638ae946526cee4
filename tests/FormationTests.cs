/*
 * Checks the offsets that each formation gives for a number of units, and how FormationPositioner
 * turns and moves them onto a target. Each case builds a formation with spacing 2, asks for
 * positions, and compares them with hand-worked values through Same. The Same helper rounds only
 * the actual values, so every expected vector must be exact at three decimals.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FormationTests
{
    /// <summary>
    /// The actual values are rounded to 3 decimals and compared as (x, y, z) tuples in order, which
    /// absorbs float error from rotations and trigonometry. A position order that differs from the
    /// expected one fails even if the set of positions matches.
    /// </summary>
    private static void Same(IEnumerable<Vector3> expected, IEnumerable<Vector3> actual) =>
        Assert.Equal(expected.Select(v => (v.x, v.y, v.z)), actual.Select(v => ((float)System.Math.Round(v.x, 3), (float)System.Math.Round(v.y, 3), (float)System.Math.Round(v.z, 3))));

    [Fact]
    public void LineIsCentredOnThePivot()
    {
        // Three units at spacing 2 span 4 m, so half of that, 2, goes on each side of the pivot: x
        // = -2, 0, 2.
        Same(new[] { new Vector3(-2, 0, 0), new Vector3(0, 0, 0), new Vector3(2, 0, 0) }, new LineFormation(2).GetPositions(3));
    }

    [Fact]
    public void CircleKeepsNeighboursOneSpacingApart()
    {
        // With 360 degrees and four units, each neighbour pair, including the last with the first
        // through (i + 1) % 4, must be exactly 2 m apart.
        var positions = new CircleFormation(2, 360).GetPositions(4);
        Assert.Equal(4, positions.Count);
        for (int i = 0; i < 4; i++)
            Assert.Equal(2f, Vector3.Distance(positions[i], positions[(i + 1) % 4]), 3);
        // A single unit sits on the pivot rather than on the ring.
        Same(new[] { Vector3.zero }, new CircleFormation(2).GetPositions(1));
    }

    [Fact]
    public void TriangleCentresItsShortLastRow()
    {
        // The expected rows hold 1, 2 and 2 units and step back 2 m in z. The short last row sits
        // at ±1, centred like the full row above it.
        Same(new[] { new Vector3(0, 0, 0), new Vector3(-1, 0, -2), new Vector3(1, 0, -2), new Vector3(-1, 0, -4), new Vector3(1, 0, -4) },
            new TriangleFormation(2, centerUnits: true, pivotInMiddle: false).GetPositions(5));
        // With the pivot in the middle, the rows at z 0, -2 and -4 shift forward by 2, so the
        // first unit ends at z = 2.
        Assert.Equal(2f, new TriangleFormation(2, centerUnits: true, pivotInMiddle: true).GetPositions(5)[0].z, 3);
    }

    [Fact]
    public void ConeSpreadsTwoArmsAndCentresItsRows()
    {
        Same(new[] { new Vector3(0, 0, 2), new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(-2, 0, -2), new Vector3(2, 0, -2) },
            new ConeFormation(2, true).GetPositions(5));
    }

    [Fact]
    public void RectangleFillsRowsAndCentresTheShortOne()
    {
        // Six units fill a row of four at x -3, -1, 1, 3. The two left over are centred at ±1, one
        // row back.
        Same(new[] { new Vector3(-3, 0, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(3, 0, 0), new Vector3(-1, 0, -2), new Vector3(1, 0, -2) },
            new RectangleFormation(4, 2, centerUnits: true, pivotInMiddle: false).GetPositions(6));
        Same(new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0) }, new RectangleFormation(4, 2).GetPositions(2));
        Assert.Empty(new RectangleFormation(4, 2).GetPositions(0));
        // With two rows at z 0 and -2, a pivot in the middle moves them forward by 1.
        Assert.Equal(1f, new RectangleFormation(4, 2, true, pivotInMiddle: true).GetPositions(6)[0].z, 3);
    }

    [Fact]
    public void PositionerFacesTheFormationTowardTheTarget()
    {
        // From the origin to (10, 0, 10) the heading is atan2(10, 10) = 45 degrees, and the single
        // unit lands on the target.
        var result = FormationPositioner.GetPositions(new List<Vector3> { Vector3.zero }, new LineFormation(2), new Vector3(10, 0, 10));
        Assert.Equal(45f, result.FacingAngle, 3);
        Same(new[] { new Vector3(10, 0, 10) }, result.UnitPositions);

        // The units' centre (1, 0, 0) lies straight behind the target (1, 0, 2), so the angle is
        // 0. The line's offsets of ±1 put the units at x 0 and 2.
        var near = FormationPositioner.GetPositions(new List<Vector3> { Vector3.zero, new Vector3(2, 0, 0) }, new LineFormation(2), new Vector3(1, 0, 2));
        Assert.Equal(0f, near.FacingAngle);
        Same(new[] { new Vector3(0, 0, 2), new Vector3(2, 0, 2) }, near.UnitPositions);

        // Rotating by 90 degrees about y sends the line's (-1, 0, 0) to (0, 0, 1) and (1, 0, 0) to
        // (0, 0, -1).
        var sideways = FormationPositioner.GetAlignedPositions(2, new LineFormation(2), Vector3.zero, 90);
        Same(new[] { new Vector3(0, 0, 1), new Vector3(0, 0, -1) }, sideways);

        var empty = FormationPositioner.GetPositions(new List<Vector3>(), new LineFormation(2), Vector3.zero);
        Assert.Empty(empty.UnitPositions);
        Assert.Equal(0f, empty.FacingAngle);
    }
}
