/*
 * Checks Utility's interpolation, mapping, searching, spherical conversion and vector helpers
 * against small inputs whose results can be worked by hand. That includes the return codes the
 * binary searches give when a value falls below or beyond the data.
 */
using UnityEngine;
using Xunit;

public class UtilityTests
{
    /// <summary>
    /// Column 1 holds 0 to 4 in order, while column 0 is always 9, so a search that read the wrong
    /// column would fail.
    /// </summary>
    static readonly float[,] Rows = { { 9, 0 }, { 9, 1 }, { 9, 2 }, { 9, 3 }, { 9, 4 } };

    [Fact]
    public void UtilityMathGivesTheDocumentedResults()
    {
        var spline = Utility.SplineInterpolation(
            new Vector3(2, 0, 1), Vector3.one, Vector3.up, Vector3.right, 0.5f);
        Near.Point(new Vector3(1.375f, 0.625f, 1), spline);
        // 25 lies 1.5 ranges past 10 on the 10–20 scale, so the result is 2 + 1.5 × 4 = 8. Values
        // outside the input range are not clamped.
        Assert.Equal(8f, Utility.Map(25, 10, 20, 2, 6));
        // The result is the index of the last entry at or below the value: 1.5 gives index 1.
        Assert.Equal(1, Utility.BinarySearch(new[] { 0f, 1f, 2f }, 1.5f));
        Assert.Equal(2, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 2.5f, 0, 4, 0));

        float radius, polar, elevation;
        Utility.CartesianToSpherical(new Vector3(0, 0, 2), out radius, out polar, out elevation);
        Assert.Equal((2f, 90f, 90f), (radius, polar, elevation));
        Utility.CartesianToSpherical(new Vector3(1, 1, 0), out radius, out polar, out elevation);
        Assert.Equal(Mathf.Sqrt(2), radius, 5);
        Assert.Equal(0f, polar, 4);
        Assert.Equal(45f, elevation, 4);

        Assert.Equal(5f, Utility.Hypot(3, 4));
        Assert.Equal(new Color(0.5f, 0.75f, 0, 0.4f), Utility.GetColorInverse(new Color(1.5f, 0.25f, 1, 0.4f)));
        Near.Point(new Vector3(0.6f, 0, 0.8f), Utility.NormalizeVector(new Vector3(3, 0, 4)));
    }

    [Fact]
    public void BinarySearchFindsTheRowAtOrBeforeTheValueAndFlagsBelowAndPastTheEnd()
    {
        var stamps = new[] { 0f, 1f, 2f, 4f };
        Assert.Equal(2, Utility.BinarySearch(stamps, 2f));
        // The search returns -1 for a value below the first entry and -2 for a value past the
        // last.
        Assert.Equal(-1, Utility.BinarySearch(stamps, -0.5f));
        Assert.Equal(-2, Utility.BinarySearch(stamps, 4.5f));
    }

    [Fact]
    public void ColumnSearchFindsTheRowByRecursionAndGivesUpPastTheLastRow()
    {
        Assert.Equal(0, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 0.5f, 0, 4, 0));
        Assert.Equal(3, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 3f, 0, 4, 0));
        // 7 lies beyond the last row, which holds 4, so the result is -1. A single-row array with
        // a larger value returns 0 instead.
        Assert.Equal(-1, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 7f, 0, 4, 0));
        Assert.Equal(0, Utility.BinarySearchWithinGivenColumnIn2DArray(new float[,] { { 5 } }, 0, 9f, 0, 0, 0));
    }
}
