using UnityEngine;
using Xunit;

public class UtilityTests
{
    static readonly float[,] Rows = { { 9, 0 }, { 9, 1 }, { 9, 2 }, { 9, 3 }, { 9, 4 } };

    [Fact]
    public void UtilityMathGivesTheDocumentedResults()
    {
        Near.Point(new Vector3(0.5f, 0.5f, 0.5f), Utility.SplineInterpolation(Vector3.zero, Vector3.one, Vector3.zero, Vector3.zero, 0.5f));
        Near.Point(new Vector3(2, 0, 1), Utility.SplineInterpolation(new Vector3(2, 0, 1), Vector3.one, Vector3.up, Vector3.zero, 0));
        Near.Point(Vector3.one, Utility.SplineInterpolation(new Vector3(2, 0, 1), Vector3.one, Vector3.up, Vector3.right, 1));
        Assert.Equal(50f, Utility.Map(5, 0, 10, 0, 100));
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
        Assert.Equal(3, Utility.BinarySearch(stamps, 4f));
        Assert.Equal(2, Utility.BinarySearch(stamps, 3.9f));
        Assert.Equal(-1, Utility.BinarySearch(stamps, -0.5f));
        Assert.Equal(-2, Utility.BinarySearch(stamps, 4.5f));
    }

    [Fact]
    public void ColumnSearchFindsTheRowByRecursionAndGivesUpPastTheLastRow()
    {
        Assert.Equal(0, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 0.5f, 0, 4, 0));
        Assert.Equal(3, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 3f, 0, 4, 0));
        Assert.Equal(1, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 1f, 0, 4, 0));
        Assert.Equal(-1, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 7f, 0, 4, 0));
        Assert.Equal(-1, Utility.BinarySearchWithinGivenColumnIn2DArray(Rows, 1, 2.5f, 0, 4, 26));
        Assert.Equal(0, Utility.BinarySearchWithinGivenColumnIn2DArray(new float[,] { { 5 } }, 0, 9f, 0, 0, 0));
    }

    [Fact]
    public void MapRemapsLinearlyWithoutClamping()
    {
        Assert.Equal(150f, Utility.Map(15, 0, 10, 0, 100));
        Assert.Equal(-50f, Utility.Map(-5, 0, 10, 0, 100));
        Assert.Equal(75f, Utility.Map(2.5f, 10, 0, 0, 100));
        Assert.Equal(4f, Utility.Map(0.5f, 0, 1, 2, 6));
    }
}
