using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace PAData.SerializeModel
{
    /// <summary>
    /// A model of measured data that can be kept in a model file.
    /// </summary>
    public interface IModel
    {
    }
}

namespace PAData
{
    /// <summary>
    /// The singularity-degree model of a piece: the measured values of its steps (columns) over many pieces (rows:
    /// results, or results × pooled pieces).
    ///
    /// Each column is put in robust standard units, z = (x - median) / (1.4826 · MAD) (the sample standard
    /// deviation where the MAD is 0), so that a single stray value hardly moves the scale. The covariance of these
    /// values, clipped to ±3 so that a stray value can't make a component of its own, is shrunk towards the identity
    /// by p / (n + p) (p columns, n rows: the fewer rows per column, the less the covariance is trusted) and split into
    /// its principal components. The singularity degrees of a row are its z values whitened by these components and
    /// turned back to the steps: each component divided by its standard deviation (P Λ^-1/2 Pᵀ z). Steps that vary
    /// together thus don't count a joint shift twice, while a value that breaks from the others stands out; with
    /// unrelated steps a degree is about the z value. A step without a value gives NaN, and so does a step with fewer
    /// than three values among the rows; a step whose values are all the same gives 0.
    /// </summary>
    public class PiecePCAModel : SerializeModel.IModel
    {
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        private const double ClipZ = 3;
        private const double MADToSigma = 1.4826;
        private const int MinValueCount = 3;

        private List<uint> StepNums_AllPcRel = new List<uint>();
        private double[] Center = new double[0];

        /// <summary>
        /// The scale of each column; NaN for a column with too few values, 0 for one whose values are all the same.
        /// </summary>
        private double[] Scale = new double[0];

        /// <summary>
        /// P Λ^-1/2 Pᵀ.
        /// </summary>
        private Matrix<double> Whitening;

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        /// <summary>
        /// Makes the model from rows of values, one value per column; StepNums_AllPcRel names the columns.
        /// </summary>
        internal void SetData(List<List<float>> Data, List<uint> StepNums_AllPcRel)
        {
            this.StepNums_AllPcRel = StepNums_AllPcRel.ToList();
            int p = StepNums_AllPcRel.Count, n = Data.Count;
            Center = new double[p];
            Scale = new double[p];
            Whitening = null;
            if (p == 0)
            {
                return;
            }
            for (int j = 0; j < p; j++)
            {
                var values = Data.Select(r => j < r.Count ? r[j] : float.NaN).Where(e => !float.IsNaN(e)).ToList();
                if (values.Count < MinValueCount)
                {
                    Center[j] = Scale[j] = double.NaN;
                    continue;
                }
                var stat = new StepMeasStat(values);
                Center[j] = stat.Median;
                Scale[j] = MADToSigma * stat.MAD;
                if (Scale[j] == 0)
                {
                    Scale[j] = Math.Sqrt(stat.Var);
                }
            }

            var clipped = Matrix<double>.Build.Dense(Math.Max(n, 1), p);
            for (int i = 0; i < n; i++)
            {
                var z = ToZ(Data[i]);
                for (int j = 0; j < p; j++)
                {
                    clipped[i, j] = Math.Max(-ClipZ, Math.Min(ClipZ, z[j]));
                }
            }
            for (int j = 0; j < p; j++)
            {
                double mean = clipped.Column(j).Average();
                for (int i = 0; i < clipped.RowCount; i++) clipped[i, j] -= mean;
            }
            double shrink = (double)p / (n + p);
            var covariance = clipped.TransposeThisAndMultiply(clipped) / Math.Max(n - 1, 1) * (1 - shrink)
                + Matrix<double>.Build.DenseIdentity(p) * shrink;
            var evd = covariance.Evd(Symmetricity.Symmetric);
            var inverseSigma = Vector<double>.Build.Dense(p, i => 1 / Math.Sqrt(Math.Max(evd.EigenValues[i].Real, shrink)));
            Whitening = evd.EigenVectors * Matrix<double>.Build.DenseOfDiagonalVector(inverseSigma) * evd.EigenVectors.Transpose();
        }

        /// <summary>
        /// The values of a row in robust standard units; 0 where a value is missing or the column has no scale.
        /// </summary>
        private Vector<double> ToZ(IList<float> Row)
        {
            return Vector<double>.Build.Dense(Center.Length, j =>
            {
                double x = j < Row.Count ? Row[j] : double.NaN;
                return double.IsNaN(x) || !(Scale[j] > 0) ? 0 : (x - Center[j]) / Scale[j];
            });
        }

        /// <summary>
        /// The singularity degree of each value of a row (one per column).
        /// </summary>
        public Vector<double> CalcSingularityDegree(Vector<float> Row)
        {
            var row = Row.ToList();
            var degrees = Whitening == null ? Vector<double>.Build.Dense(Center.Length, double.NaN) : Whitening * ToZ(row);
            for (int j = 0; j < degrees.Count; j++)
            {
                if (j >= row.Count || float.IsNaN(row[j]) || double.IsNaN(Scale[j]))
                {
                    degrees[j] = double.NaN;
                }
                else if (Scale[j] == 0)
                {
                    degrees[j] = 0;
                }
            }
            return degrees;
        }

        /// <summary>
        /// Column index → step number in the piece.
        /// </summary>
        public Dictionary<int, uint> GetDict_ElemIndex()
        {
            return StepNums_AllPcRel.Select((e, i) => new { e, i }).ToDictionary(e => e.i, e => e.e);
        }

        /// <summary>
        /// Step number in the piece → column index.
        /// </summary>
        public Dictionary<uint, int> GetDict_StepNum_AllPcRel()
        {
            return StepNums_AllPcRel.Select((e, i) => new { e, i }).ToDictionary(e => e.e, e => e.i);
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
