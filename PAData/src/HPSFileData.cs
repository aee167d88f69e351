using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PAData
{
    /// <summary>
    /// Reads a model file (.hps): singularity-degree models (PiecePCAModel), each kept as the data it is made from.
    ///
    /// Format: text; blank lines and lines starting with ';' are skipped. Per model:
    ///   [Model 1]          the key of the model (a whole number)
    ///   Steps=1,2,3        the step numbers in the piece, one per column
    ///   101.2,99.8,NaN     the rows of measured values, one value per column ("NaN" for none)
    /// Numbers use '.' as the decimal point. A malformed file throws FormatException.
    /// </summary>
    public class HPSFileData
    {
        /// <summary>
        /// Adds the models of the file to Models (made when null), in place of those of the same key.
        /// </summary>
        public void ReadHPS(ref Dictionary<int, SerializeModel.IModel> Models, string Path)
        {
            Models = Models ?? new Dictionary<int, SerializeModel.IModel>();
            var keys = new List<int>();
            var steps = new List<List<uint>>();
            var rows = new List<List<List<float>>>();
            foreach (var line in File.ReadLines(Path).Select(e => e.Trim()).Where(e => e.Length != 0 && !e.StartsWith(";")))
            {
                if (line.StartsWith("[Model ") && line.EndsWith("]"))
                {
                    keys.Add(int.Parse(line.Substring(7, line.Length - 8), CultureInfo.InvariantCulture));
                    steps.Add(null);
                    rows.Add(new List<List<float>>());
                }
                else if (keys.Count == 0)
                {
                    throw new FormatException(line);
                }
                else if (line.StartsWith("Steps="))
                {
                    steps[steps.Count - 1] = line.Substring(6).Split(',').Select(e => uint.Parse(e.Trim(), CultureInfo.InvariantCulture)).ToList();
                }
                else
                {
                    rows[rows.Count - 1].Add(line.Split(',').Select(e => float.Parse(e.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToList());
                }
            }
            for (int i = 0; i < keys.Count; i++)
            {
                var model = new PiecePCAModel();
                model.SetData(rows[i], steps[i] ?? throw new FormatException("No steps for model " + keys[i]));
                Models[keys[i]] = model;
            }
        }
    }
}
