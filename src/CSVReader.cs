/*
 * Loads a CSV text asset, splits it into rows of cells with a small quote-aware state machine,
 * then pairs each later row with the header row to build one dictionary per record. ParseRows does
 * all the splitting and knows nothing of headers. Read only strips the byte-order mark, skips
 * blank rows and maps cells to trimmed header names.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads a CSV TextAsset from Resources. The header row gives the keys; each later row becomes a
/// dictionary of its cells by header. Quoted cells may hold commas, line breaks and doubled quotes.
/// Every value is a string.
/// </summary>
public static class CSVReader
{
    public static List<Dictionary<string, object>> Read(string file)
    {
        var list = new List<Dictionary<string, object>>();
        var data = Resources.Load(file) as TextAsset;
        // A missing asset, or one that is not a TextAsset, logs an error and returns an empty list
        // instead of throwing.
        if (data == null)
        {
            Debug.LogError("CSV file not found: " + file);
            return list;
        }

        // Without stripping the byte-order mark, the first header key would start with it and
        // never match its plain name.
        var rows = ParseRows(data.text.TrimStart('\uFEFF'));
        if (rows.Count == 0)
        {
            return list;
        }

        var header = rows[0];
        for (int i = 1; i < rows.Count; i++)
        {
            var row = rows[i];
            // Blank lines are skipped.
            if (row.Count == 1 && row[0].Length == 0)
            {
                continue;
            }

            var entry = new Dictionary<string, object>();
            // Cells beyond the header count are dropped, and a short row gets empty strings for
            // its missing cells. A repeated header name keeps the value of its later column.
            // Header names are trimmed here, but cell values are not.
            for (int j = 0; j < header.Count; j++)
            {
                entry[header[j].Trim()] = j < row.Count ? row[j] : string.Empty;
            }
            list.Add(entry);
        }
        return list;
    }

    private static List<List<string>> ParseRows(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        int i = 0;

        while (i < text.Length)
        {
            char c = text[i];
            if (quoted)
            {
                // Inside quotes, a doubled quote adds one quote and skips the second. A lone quote
                // ends quoting, and any characters after it join the same cell, e.g. "a""b"c reads
                // as a"bc.
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else
                {
                    cell.Append(c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Clear();
            }
            else if (c == '\r' || c == '\n')
            {
                // Consuming the \n of a CRLF pair makes it one line end; otherwise the \n would
                // close an extra empty row.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                row.Add(cell.ToString());
                cell.Clear();
                rows.Add(row);
                row = new List<string>();
            }
            else
            {
                cell.Append(c);
            }
            i++;
        }

        // The last line may have no line break.
        if (cell.Length > 0 || row.Count > 0)
        {
            row.Add(cell.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
