using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a CSV text asset into rows and columns: one row per non-empty line, columns split on
/// every comma (no quote handling). The first headerRows rows are skipped.
/// </summary>
public class CSVParserScript
{
    public List<List<string>> csvData;

    public CSVParserScript(TextAsset csv, int headerRows)
    {
        csvData = new List<List<string>>();

        string[] lines = csv.text.Split('\n');
        int skipped = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].TrimEnd('\r');
            if (line == "")
            {
                continue;
            }
            if (skipped < headerRows)
            {
                skipped++;
                continue;
            }
            csvData.Add(new List<string>(line.Split(',')));
        }
    }
}
