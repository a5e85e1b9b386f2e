/*
 * Evaluates a normal distribution whose mean and standard deviation are fixed at construction.
 * Probability returns the density, while CDF and InverseCDF rescale their argument and delegate to
 * StandardError.
 */
using System;

namespace LORVIVIO.Math
{
	public class NormalDistribution
	{
		private double _mu;

		private double _sig;

		public NormalDistribution(double mean = 0.0, double stddev = 1.0)
		{
			_mu = mean;
			_sig = stddev;
		}

		public double Probability(double x)
		{
			return 1.0 / (System.Math.Sqrt(System.Math.PI * 2.0) * _sig) * System.Math.Exp(-0.5 * System.Math.Pow((x - _mu) / _sig, 2.0));
		}

		public double CDF(double x)
		{
			return 0.5 * StandardError.Compliment((0.0 - 1.0) / System.Math.Sqrt(2.0) * ((x - _mu) / _sig));
		}

		public double InverseCDF(double p)
		{
			return (0.0 - System.Math.Sqrt(2.0)) * _sig * StandardError.ComplimentInverse(2.0 * p) + _mu;
		}
	}
}
