/*
 * Samples quadratic and cubic Bezier curves into point lists and offers helpers that work on those
 * samples. newCurve clears the outputs and picks the quadratic builder for three control points or
 * the cubic one for four. The barycenter builders place points at evenly spaced parameter values.
 * newCurveSplit instead adapts the parameter step so consecutive points lie roughly a given
 * distance apart. thomas searches for a uniform sample count that fits a target segment length,
 * and curveLength and curveCrossed measure or compare sampled lists.
 */
using System.Collections.Generic;
using UnityEngine;

public static class bezierCurveStatic
{
    /// <summary>
    /// ptsPosition is also an output here: it is cleared and refilled with the control points
    /// before sampling.
    /// </summary>
    public static void newCurve(int precision, Vector3 pts0, Vector3 pts1, Vector3 pts2, List<Vector3> baryList, List<Vector3> ptsPosition)
    {
        baryList.Clear();
        ptsPosition.Clear();
        ptsPosition.Add(pts0);
        ptsPosition.Add(pts1);
        ptsPosition.Add(pts2);
        barycenter2(ptsPosition, baryList, precision);
    }

    public static void newCurve(int precision, Vector3 pts0, Vector3 pts1, Vector3 pts2, Vector3 pts3, List<Vector3> baryList, List<Vector3> ptsPosition)
    {
        baryList.Clear();
        ptsPosition.Clear();
        ptsPosition.Add(pts0);
        ptsPosition.Add(pts1);
        ptsPosition.Add(pts2);
        ptsPosition.Add(pts3);
        barycenter3(ptsPosition, baryList, precision);
    }

    /// <summary>
    /// Any count other than three or four leaves baryList empty rather than throwing.
    /// </summary>
    public static void newCurve(int precision, List<Vector3> ptsPosition, List<Vector3> baryList)
    {
        baryList.Clear();
        if (ptsPosition.Count == 3)
        {
            barycenter2(ptsPosition, baryList, precision);
        }
        else if (ptsPosition.Count == 4)
        {
            barycenter3(ptsPosition, baryList, precision);
        }
        else
        {
            baryList.Clear();
        }
    }

    //#################
    static void barycenter2(List<Vector3> ptsPosition, List<Vector3> baryList, int precision)
    {
        // Produces precision + 1 points: the exact start, then precision - 1 points of (1-t)^2 P0
        // + 2t(1-t) P1 + t^2 P2 at t = 1/precision, 2/precision and so on, then the exact end.
        // With precision 4 the interior values are t = 0.25, 0.5 and 0.75. A precision of 1 or
        // less gives only the two endpoints because the loop never runs.
        float a = 1.0f / precision;
        baryList.Add(ptsPosition[0]);
        Vector3 pts = new Vector3();
        for (int i = 1; i < precision; i++)
        {
            pts.x = (1 - a) * (1 - a) * ptsPosition[0].x + 2 * a * (1 - a) * ptsPosition[1].x + a * a * ptsPosition[2].x;
            pts.y = (1 - a) * (1 - a) * ptsPosition[0].y + 2 * a * (1 - a) * ptsPosition[1].y + a * a * ptsPosition[2].y;
            pts.z = (1 - a) * (1 - a) * ptsPosition[0].z + 2 * a * (1 - a) * ptsPosition[1].z + a * a * ptsPosition[2].z;
            baryList.Add(pts);
            // The parameter grows by repeated float addition, but the integer i fixes the loop
            // count, so the number of points never depends on rounding.
            a += 1.0f / precision;
        }
        baryList.Add(ptsPosition[2]);
    }

    /// <summary>
    /// Same sampling from three explicit points; it appends to baryList without clearing it.
    /// </summary>
    public static void barycenter2(Vector3 A, Vector3 B, Vector3 C, List<Vector3> baryList, int precision)
    {
        float i = 1.0f / precision;
        baryList.Add(A);
        Vector3 position = new Vector3();
        for (int j = 1; j < precision; j++)
        {
            position.x = (1 - i) * (1 - i) * A.x + 2 * i * (1 - i) * B.x + i * i * C.x;
            position.y = (1 - i) * (1 - i) * A.y + 2 * i * (1 - i) * B.y + i * i * C.y;
            position.z = (1 - i) * (1 - i) * A.z + 2 * i * (1 - i) * B.z + i * i * C.z;
            baryList.Add(position);
            i += 1.0f / precision;
        }
        baryList.Add(C);
    }

    static void barycenter3(List<Vector3> ptsPosition, List<Vector3> baryList, float precision)
    {
        // A non-positive precision becomes 1, which gives only the two endpoints.
        if (precision <= 0)
        {
            precision = 1;
        }
        float Percentage = 1.0f / precision;
        Vector3 pts = new Vector3();
        baryList.Add(ptsPosition[0]);
        // Evaluates (1-t)^3 P0 + 3t(1-t)^2 P1 + 3t^2(1-t) P2 + t^3 P3. Unlike barycenter2, the
        // float parameter itself bounds the loop. When 1/precision is not exact in float, the
        // running sum can land just below 1 and add an extra point next to the end. With precision
        // 4 the steps are exact and give t = 0.25, 0.5 and 0.75.
        for (; Percentage < 1.0f; Percentage += 1.0f / precision)
        {
            pts.x = (1 - Percentage) * (1 - Percentage) * (1 - Percentage) * ptsPosition[0].x + ((1 - Percentage) * (1 - Percentage) * 3 * Percentage) * ptsPosition[1].x + (3 * Percentage * Percentage * (1 - Percentage) * ptsPosition[2].x) + Percentage * Percentage * Percentage * ptsPosition[3].x;
            pts.y = (1 - Percentage) * (1 - Percentage) * (1 - Percentage) * ptsPosition[0].y + ((1 - Percentage) * (1 - Percentage) * 3 * Percentage) * ptsPosition[1].y + (3 * Percentage * Percentage * (1 - Percentage) * ptsPosition[2].y) + Percentage * Percentage * Percentage * ptsPosition[3].y;
            pts.z = (1 - Percentage) * (1 - Percentage) * (1 - Percentage) * ptsPosition[0].z + ((1 - Percentage) * (1 - Percentage) * 3 * Percentage) * ptsPosition[1].z + (3 * Percentage * Percentage * (1 - Percentage) * ptsPosition[2].z) + Percentage * Percentage * Percentage * ptsPosition[3].z;
            baryList.Add(pts);
        }
        baryList.Add(ptsPosition[3]);
    }

    /// <summary>
    /// Cubic sampling from four explicit points with the same float-bounded loop; it appends
    /// without clearing baryList.
    /// </summary>
    public static void barycenter3(Vector3 A, Vector3 B, Vector3 C, Vector3 D, List<Vector3> baryList, float precision)
    {
        if (precision <= 0)
        {
            precision = 1;
        }
        float Percentage = 1.0f / precision;
        Vector3 position = new Vector3();
        baryList.Add(A);
        for (; Percentage < 1.0f; Percentage += 1.0f / precision)
        {
            position.x = (1 - Percentage) * (1 - Percentage) * (1 - Percentage) * A.x + ((1 - Percentage) * (1 - Percentage) * 3 * Percentage) * B.x + (3 * Percentage * Percentage * (1 - Percentage) * C.x) + Percentage * Percentage * Percentage * D.x;
            position.y = (1 - Percentage) * (1 - Percentage) * (1 - Percentage) * A.y + ((1 - Percentage) * (1 - Percentage) * 3 * Percentage) * B.y + (3 * Percentage * Percentage * (1 - Percentage) * C.y) + Percentage * Percentage * Percentage * D.y;
            position.z = (1 - Percentage) * (1 - Percentage) * (1 - Percentage) * A.z + ((1 - Percentage) * (1 - Percentage) * 3 * Percentage) * B.z + (3 * Percentage * Percentage * (1 - Percentage) * C.z) + Percentage * Percentage * Percentage * D.z;
            baryList.Add(position);
        }
        baryList.Add(D);
    }

    //This function calcul the length of the curve used in this script
    public static float curveLength(List<Vector3> baryList, int precision)
    {
        // Sums the first precision segments, so baryList needs at least precision + 1 points.
        // barycenter2 produces exactly that for the same precision; the cubic builders may not.
        float distance = 0f;
        for (int i = 0; i < precision; i++)
        {
            distance += segmentLength(baryList[i], baryList[i + 1]);
        }
        return distance;
    }

    //This function calcul the length of a segment
    public static float segmentLength(Vector3 A, Vector3 B)
    {
        return Mathf.Sqrt((B.x - A.x) * (B.x - A.x) + (B.y - A.y) * (B.y - A.y) + (B.z - A.z) * (B.z - A.z));
    }

    public static void doSomethingAllDistance(float distance, List<Vector3> baryList, int precision)
    {
        float currDistance = 0;
        float x = 0;
        float y = 0;
        float z = 0;
        for (int i = 0; i < precision; i++)
        {
            currDistance += segmentLength(baryList[i], baryList[i + 1]);
            if (currDistance >= distance)
            {
                currDistance -= distance;
                float weight = 1f - currDistance / segmentLength(baryList[i], baryList[i + 1]);
                x = baryList[i].x + (weight * (baryList[i + 1].x - baryList[i].x));
                y = baryList[i].y + (weight * (baryList[i + 1].y - baryList[i].y));
                z = baryList[i].z + (weight * (baryList[i + 1].z - baryList[i].z));
            }
        }
    }

    /// <summary>
    /// Each call adds a new cube named "point", scaled to 0.01, at the given position. Nothing is
    /// returned, so the caller keeps no reference to it.
    /// </summary>
    public static void createPoint(float X, float Y, float Z)
    {
        GameObject point = GameObject.CreatePrimitive(PrimitiveType.Cube);
        point.name = "point";
        point.transform.position = new Vector3(X, Y, Z);
        point.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    }

    /// <summary>
    /// Compares every sample of one curve with every sample of the other, so the cost grows with
    /// the product of their counts. Only sampled points are tested, not the segments between them.
    /// An empty list gives false, and points exactly maxDistance apart do not count.
    /// </summary>
    public static bool curveCrossed(List<Vector3> curve1, List<Vector3> curve2, float maxDistance)
    {
        for (int i = 0; i < curve1.Count; i++)
        {
            for (int j = 0; j < curve2.Count; j++)
            {
                if (maxDistance > segmentLength(curve1[i], curve2[j]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds barylist with uniform cubic sampling, starting from 30 segments, and adjusts the
    /// count until the first segment's length matches distance. ptsPosition must hold four control
    /// points.
    /// </summary>
    public static void thomas(List<Vector3> ptsPosition, List<Vector3> barylist, int distance)
    {
        barylist.Clear();
        float ex, oldex;
        int estimation = 30;
        bool isFind = false;
        bool wasMorePrecise = true;

        // The large starting value keeps the stop test from firing on the first pass.
        oldex = 10000000f;
        barycenter3(ptsPosition, barylist, estimation);
        ex = distance - segmentLength(barylist[0], barylist[1]);
        while (!isFind)
        {
            // ex > 0 means the first segment is shorter than the target, so fewer segments are
            // used to lengthen it; ex < 0 does the opposite.
            if (ex > 0)
            {
                estimation--;
                barylist.Clear();
                barycenter3(ptsPosition, barylist, estimation);
                ex = distance - segmentLength(barylist[0], barylist[1]);
                wasMorePrecise = true;
            }
            else if (ex < 0)
            {
                estimation++;
                barylist.Clear();
                barycenter3(ptsPosition, barylist, estimation);
                ex = distance - segmentLength(barylist[0], barylist[1]);
                wasMorePrecise = false;
            }
            else
            {
                isFind = true;
            }
            // Stops as soon as the signed error ex is larger than on the previous pass, then
            // rebuilds with the count from one step back. When coming down from segments that are
            // too short, ex shrinks until it turns negative. The next step back up makes it
            // positive again. For example, if 10 segments overshoot and 11 undershoot, the counts
            // go 11, 10, 11 and the search settles on 10.
            if (oldex < ex && wasMorePrecise)
            {
                barylist.Clear();
                barycenter3(ptsPosition, barylist, (estimation + 1));
                isFind = true;
            }
            else if (oldex < ex && !wasMorePrecise)
            {
                barylist.Clear();
                barycenter3(ptsPosition, barylist, (estimation - 1));
                isFind = true;
            }
            oldex = ex;
        }
    }

    /// <summary>
    /// Each candidate is accepted when its distance from the last kept point lies between 0.3 and
    /// 1.7 times Distance. Otherwise the step is rescaled and the candidate retried from the last
    /// kept parameter, up to five times, after which it is kept anyway. Points are appended after
    /// existing content, and ptsPosition must hold four control points.
    /// </summary>
    public static void newCurveSplit(List<Vector3> ptsPosition, List<Vector3> barylist, float Distance)
    {

        if (Distance < 0.1f)
        {
            Distance = 0.1f;
        }
        //Step est utiliser pour determiner la position actuel de A
        float step = 0.1f;
        float start = step;
        float currentPoint = step;
        Vector3 pts = new Vector3();
        // startIndex marks where this curve's points begin, so the end-point rule below only
        // replaces a point this call added, never the start point or earlier content.
        int startIndex = barylist.Count;
        barylist.Add(ptsPosition[0]);
        float distance = 0;
        Vector3 A = ptsPosition[0];
        int Try = 5;
        while (start < 1.0f)
        {
            pts.x = (1 - start) * (1 - start) * (1 - start) * ptsPosition[0].x + ((1 - start) * (1 - start) * 3 * start) * ptsPosition[1].x + (3 * start * start * (1 - start) * ptsPosition[2].x) + start * start * start * ptsPosition[3].x;
            pts.y = (1 - start) * (1 - start) * (1 - start) * ptsPosition[0].y + ((1 - start) * (1 - start) * 3 * start) * ptsPosition[1].y + (3 * start * start * (1 - start) * ptsPosition[2].y) + start * start * start * ptsPosition[3].y;
            pts.z = (1 - start) * (1 - start) * (1 - start) * ptsPosition[0].z + ((1 - start) * (1 - start) * 3 * start) * ptsPosition[1].z + (3 * start * start * (1 - start) * ptsPosition[2].z) + start * start * start * ptsPosition[3].z;

            distance = Vector3.Distance(pts, A);
            if (Try != 0)
            {
                //Si on se trouve trop loin du point precedent
                if (distance > Distance + Distance * 0.7f)
                {
                    Try--;
                    // Dividing by distance/Distance moves the step toward the target spacing. With
                    // Distance 1, a candidate 2.5 away turns a step of 0.05 into 0.02.
                    step /= distance / Distance;
                    start = currentPoint + step;
                    continue;
                }
                //Si on se trouve trop pres du point precedent
                else if (distance < Distance - Distance * 0.7f)
                {
                    Try--;
                    step /= distance / Distance;
                    start = currentPoint + step;
                    continue;
                }
                //Si il n'y a aucun soucis
            }
            // After an accepted point the step goes back to 0.05 and the retry budget to five, so
            // every new point starts its search from the same guess.
            step = 0.05f;
            Try = 5;
            A = pts;
            barylist.Add(pts);
            currentPoint = start;
            start += step;
        }
        // If the last kept interior point lies within Distance of the end, it is replaced by the
        // end point instead of leaving a short final gap.
        if (barylist.Count - 1 > startIndex && Vector3.Distance(ptsPosition[3], barylist[barylist.Count - 1]) < Distance)
        {
            barylist[barylist.Count - 1] = ptsPosition[3];
        }
        else
        {
            barylist.Add(ptsPosition[3]);
        }
    }

    /// <summary>
    /// Same adaptive sampling with the control points passed directly. last holds the most recent
    /// kept point because A names the first control point.
    /// </summary>
    public static void newCurveSplit(Vector3 A, Vector3 B, Vector3 C, Vector3 D, List<Vector3> barylist, float Distance)
    {

        if (Distance < 0.1f)
        {
            Distance = 0.1f;
        }
        //Step est utiliser pour determiner la position actuel de A
        float step = 0.1f;
        float start = step;
        float currentPoint = step;
        Vector3 pts = new Vector3();
        int startIndex = barylist.Count;
        barylist.Add(A);
        float distance = 0;
        Vector3 last = A;
        int Try = 5;
        while (start < 1.0f)
        {
            pts.x = (1 - start) * (1 - start) * (1 - start) * A.x + ((1 - start) * (1 - start) * 3 * start) * B.x + (3 * start * start * (1 - start) * C.x) + start * start * start * D.x;
            pts.y = (1 - start) * (1 - start) * (1 - start) * A.y + ((1 - start) * (1 - start) * 3 * start) * B.y + (3 * start * start * (1 - start) * C.y) + start * start * start * D.y;
            pts.z = (1 - start) * (1 - start) * (1 - start) * A.z + ((1 - start) * (1 - start) * 3 * start) * B.z + (3 * start * start * (1 - start) * C.z) + start * start * start * D.z;

            distance = Vector3.Distance(pts, last);
            if (Try != 0)
            {
                //Si on se trouve trop loin du point precedent
                if (distance > Distance + Distance * 0.7f)
                {
                    Try--;
                    step /= distance / Distance;
                    start = currentPoint + step;
                    continue;
                }
                //Si on se trouve trop pres du point precedent
                else if (distance < Distance - Distance * 0.7f)
                {
                    Try--;
                    step /= distance / Distance;
                    start = currentPoint + step;
                    continue;
                }
                //Si il n'y a aucun soucis
            }
            step = 0.05f;
            Try = 5;
            last = pts;
            barylist.Add(pts);
            currentPoint = start;
            start += step;
        }
        if (barylist.Count - 1 > startIndex && Vector3.Distance(D, barylist[barylist.Count - 1]) < Distance)
        {
            barylist[barylist.Count - 1] = D;
        }
        else
        {
            barylist.Add(D);
        }
    }

}
