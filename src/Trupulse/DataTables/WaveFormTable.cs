/*
 * Loads a comma-separated file whose first line is a header into a list of records, each an
 * integer index with two text fields, and finds records by index. A load replaces the list, and
 * lookups search it in order.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace TalnoTec.Trupulse.DataTables
{
    public class WaveFormData
    {
        public int Index { get; set; }
        public string PRF0 { get; set; }
        public string PRFmax { get; set; }

        public override string ToString()
        {
            return $"[{Index}] PRF0={PRF0}, PRFmax={PRFmax}";
        }
    }

    public class WaveFormTable
    {
        public List<WaveFormData> DataList { get; private set; } = new List<WaveFormData>();
        /// <summary>
        /// Returns false and leaves the list untouched when the file is missing. Otherwise the list
        /// is cleared first, so an empty header or an exception leaves it empty or holding only the
        /// rows read before the failure.
        /// </summary>
        public bool LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath)) return false;

            DataList.Clear();

            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    // 헤더 건너뛰기 (첫 줄)
                    string header = reader.ReadLine();
                    if (string.IsNullOrEmpty(header)) return false;

                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (string.IsNullOrWhiteSpace(line)) continue;

                        // Only the first three fields are used, kept as trimmed text: "3, 10
                        // ,200,x" becomes index 3 with "10" and "200".
                        var values = line.Split(',');

                        // 최소한 Index, PRF0, PRFmax는 있어야 함
                        if (values.Length < 3) continue;

                        // Index 파싱 (데이터가 깨진 줄 방지)
                        if (!int.TryParse(values[0].Trim(), out int index)) continue;

                        var data = new WaveFormData
                        {
                            Index = index,
                            PRF0 = values[1].Trim(),
                            PRFmax = values[2].Trim()
                        };

                        // 캐싱된 리스트에 초기 로딩
                        DataList.Add(data);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"CSV Load Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns the first record with that index, or null if there is none; with duplicate
        /// indexes the earlier row wins.
        /// </summary>
        public WaveFormData GetWaveForm(int index)
        {
            return DataList.Find(d => d.Index == index);
        }
    }
}
