/*
 * Debug panels drawn with IMGUI, each through its own OnGUI into a given area, plus a plain timing
 * record. DataTableGUI keeps boxed row values under weighted columns and re-sorts them when a
 * header is clicked. TimeLineGUI and ProfilerGUI take samples from any thread under a lock and are
 * read on the Unity thread; ProfilerGUI shows nothing new until its Update takes a snapshot.
 * DetailSelecterGUI finds the scene's block processors on every draw and switches them in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timing record of one action name on a thread.
/// </summary>
public class ActionStats
{
    public string ActionName;
    public long TotalMSTime;
    public long ExecutionCount;
    public long MaxTime;
    public long LastMSTime;
}

/// <summary>
/// Debug table: typed columns with width weights, rows of values, sortable by a column (click a
/// header), drawn with IMGUI inside an area.
/// </summary>
public class DataTableGUI
{
    private class Column
    {
        public string Name;
        public int Weight;
    }

    /// <summary>
    /// Each row is sized to the column count when GetNewRawId made it, so a row made before a later
    /// AddColumn is shorter than Columns; Order and OnGUI read past its end as null.
    /// </summary>
    private List<Column> Columns = new List<Column>();
    private List<object[]> Rows = new List<object[]>();
    private int SortColumn;
    private bool Descending = true;
    /// <summary>
    /// Only y is used: its integer part is the index of the first row drawn.
    /// </summary>
    private Vector2 Scroll;

    /// <summary>
    /// T is the column's value type; the rows hold the values boxed, and they sort by their own
    /// comparison, so the table keeps only the name and weight.
    /// </summary>
    public void AddColumn<T>(string Name, int WidthWeight)
    {
        // The weight is clamped to at least 1, so the weight total OnGUI divides by is never zero
        // once a column exists.
        Columns.Add(new Column { Name = Name, Weight = Math.Max(1, WidthWeight) });
    }

    public void Clear(bool ClearColumns)
    {
        Rows.Clear();
        if (ClearColumns)
            Columns.Clear();
    }

    /// <summary>
    /// Returns the row's index in Rows; Order re-sorts Rows, so an index taken before a sort may
    /// name another row afterwards.
    /// </summary>
    public int GetNewRawId()
    {
        Rows.Add(new object[Columns.Count]);
        return Rows.Count - 1;
    }

    public void AddValue<T>(int Row, int Column, T Value)
    {
        // Out-of-range rows or columns are dropped without error.
        if (Row >= 0 && Row < Rows.Count && Column >= 0 && Column < Columns.Count)
            Rows[Row][Column] = Value;
    }

    public void AddValue<T>(int Row, string Column, T Value)
    {
        // An unknown name gives FindIndex -1, which the range check drops.
        AddValue(Row, Columns.FindIndex(c => c.Name == Column), Value);
    }

    public void Order()
    {
        int C = SortColumn;
        Rows.Sort((a, b) =>
        {
            // Uses the values' own comparison, with null below any value, so empty cells come
            // first ascending and last descending.
            int r = Comparer<object>.Default.Compare(C < a.Length ? a[C] : null, C < b.Length ? b[C] : null);
            return Descending ? -r : r;
        });
    }

    public void OnGUI(Rect Window, Rect Area)
    {
        if (Columns.Count == 0)
            return;
        int Total = 0;
        foreach (Column c in Columns)
            Total += c.Weight;
        float x = Area.x;
        for (int i = 0; i < Columns.Count; i++)
        {
            // Widths split Area.width by weight: weights 2, 1, 1 over 400 px give 200, 100 and
            // 100.
            float w = Area.width * Columns[i].Weight / Total;
            if (GUI.Button(new Rect(x, Area.y, w, 20), Columns[i].Name))
            {
                // Clicking the current sort column flips the direction; clicking another column
                // starts it descending.
                Descending = SortColumn == i ? !Descending : true;
                SortColumn = i;
                Order();
            }
            x += w;
        }
        int First = (int)Scroll.y;
        // Rows are 20 px under a 20 px header: an area 220 high shows (220 - 20) / 20 = 10 rows,
        // and never fewer than zero.
        int Visible = Math.Max(0, (int)((Area.height - 20) / 20));
        for (int r = First; r < Rows.Count && r < First + Visible; r++)
        {
            x = Area.x;
            float y = Area.y + 20 + (r - First) * 20;
            for (int i = 0; i < Columns.Count; i++)
            {
                float w = Area.width * Columns[i].Weight / Total;
                object V = i < Rows[r].Length ? Rows[r][i] : null;
                GUI.Label(new Rect(x, y, w, 20), V != null ? V.ToString() : "");
                x += w;
            }
        }
        // The slider shows only when rows overflow; its range 0 to Rows.Count - Visible keeps the
        // last page full, e.g. 25 rows with 10 visible scroll from 0 to 15.
        if (Rows.Count > Visible)
            Scroll.y = GUI.HorizontalSlider(new Rect(Area.x, Area.y + Area.height - 10, Area.width, 10), Scroll.y, 0, Rows.Count - Visible);
    }
}

/// <summary>
/// Debug timeline: one line per thread, one box per recorded action (start and duration in
/// seconds / milliseconds), showing the last TimeSpan seconds.
/// </summary>
public class TimeLineGUI
{
    public float TimeSpan = 5f;
    private struct Entry
    {
        public string Name;
        public float Start;
        public float Duration;
        public byte Kind;
    }

    private List<string> Lines = new List<string>();
    private List<List<Entry>> Entries = new List<List<Entry>>();

    public void AddLine(string Name)
    {
        Lines.Add(Name);
        Entries.Add(new List<Entry>());
    }

    public void AddObject(int Line, string Name, float Start, float DurationMS, byte Kind)
    {
        if (Line < 0 || Line >= Lines.Count)
            return;
        lock (Entries)
        {
            List<Entry> L = Entries[Line];
            // Durations arrive in milliseconds and are stored in seconds. Only leading entries are
            // pruned, those ending more than TimeSpan before the new Start: with TimeSpan 5 and
            // Start 12, entries ending before 7.
            L.Add(new Entry { Name = Name, Start = Start, Duration = DurationMS * 0.001f, Kind = Kind });
            while (L.Count > 0 && L[0].Start + L[0].Duration < Start - TimeSpan)
                L.RemoveAt(0);
        }
    }

    public void OnGUI(Rect Window, Rect Area)
    {
        float End = 0;
        lock (Entries)
        {
            foreach (List<Entry> L in Entries)
                foreach (Entry E in L)
                    End = Mathf.Max(End, E.Start + E.Duration);
            float Height = Lines.Count == 0 ? 0 : Area.height / Lines.Count;
            for (int i = 0; i < Lines.Count; i++)
            {
                float y = Area.y + i * Height;
                GUI.Label(new Rect(Area.x, y, 100, Height), Lines[i]);
                foreach (Entry E in Entries[i])
                {
                    // The window ends at the latest entry end: with End 12 and TimeSpan 5, an
                    // entry starting at 9.5 sits halfway across the part of the area right of the
                    // 100 px label column.
                    float x0 = Area.x + 100 + (E.Start - (End - TimeSpan)) / TimeSpan * (Area.width - 100);
                    float w = Mathf.Max(1, E.Duration / TimeSpan * (Area.width - 100));
                    GUI.color = E.Kind == 0 ? Color.red : Color.white;
                    GUI.Box(new Rect(x0, y, w, Height), "");
                }
            }
            GUI.color = Color.white;
        }
    }
}

/// <summary>
/// Debug profiler: calls per second of each action name per thread, refreshed every second by
/// Update.
/// </summary>
public class ProfilerGUI
{
    private Dictionary<string, int> Counting = new Dictionary<string, int>();
    private List<KeyValuePair<string, int>> LastSecond = new List<KeyValuePair<string, int>>();
    private float NextUpdate;

    public void AddAction(int ThreadId, string Name)
    {
        string Key = ThreadId + ":" + Name;
        lock (Counting)
        {
            int Count;
            // A missing key leaves Count at 0, so the first call stores 1.
            Counting.TryGetValue(Key, out Count);
            Counting[Key] = Count + 1;
        }
    }

    public void Update()
    {
        if (Time.realtimeSinceStartup < NextUpdate)
            return;
        NextUpdate = Time.realtimeSinceStartup + 1f;
        lock (Counting)
        {
            // Counts are copied and reset under the lock; the copy is sorted, highest first, after
            // the lock is released.
            LastSecond = new List<KeyValuePair<string, int>>(Counting);
            Counting.Clear();
        }
        LastSecond.Sort((a, b) => b.Value.CompareTo(a.Value));
    }

    public void OnGUI(Rect Window, Rect Area)
    {
        float y = Area.y;
        foreach (KeyValuePair<string, int> P in LastSecond)
        {
            if (y + 20 > Area.y + Area.height)
                break;
            GUI.Label(new Rect(Area.x, y, Area.width, 20), P.Key + " : " + P.Value + "/s");
            y += 20;
        }
    }
}

/// <summary>
/// Debug options: toggles every block processor of the scene on or off (left area) and shows
/// the selected processor's name and priority (right area).
/// </summary>
public class DetailSelecterGUI : MonoBehaviour
{
    private IBlockProcessor Selected;

    public void DrawOptions(Rect Left, Rect Right)
    {
        IBlockProcessor[] Processors = FindObjectsOfType<IBlockProcessor>();
        float y = Left.y;
        foreach (IBlockProcessor P in Processors)
        {
            // The toggle writes enabled straight back, so unticking a processor disables its
            // component at once.
            P.enabled = GUI.Toggle(new Rect(Left.x, y, Left.width - 60, 20), P.enabled, P.name);
            if (GUI.Button(new Rect(Left.x + Left.width - 60, y, 60, 20), "Select"))
                Selected = P;
            y += 20;
        }
        if (Selected != null)
            GUI.Label(new Rect(Right.x, Right.y, Right.width, 20), Selected.name + " (" + Selected.GetType().Name + ") Priority:" + Selected.Priority);
    }
}
