using System;

namespace LORVIVIO.Math
{
	/// <summary>
	/// The complementary error function erfc(x) = 1 - erf(x) and its inverse.
	/// </summary>
	public static class StandardError
	{
		/// <summary>
		/// erfc(x), from 2 at -infinity through 1 at 0 to 0 at +infinity. Chebyshev fit with a
		/// relative error below 1.2e-7 everywhere.
		/// </summary>
		public static double Compliment(double x)
		{
			double z = System.Math.Abs(x);
			double t = 1.0 / (1.0 + 0.5 * z);
			double result = t * System.Math.Exp(0.0 - z * z - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418 + t * (-0.18628806 + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587 + t * (-0.82215223 + t * 0.17087277)))))))));
			return (x >= 0.0) ? result : (2.0 - result);
		}

		/// <summary>
		/// The x for which erfc(x) = p, for p strictly between 0 and 2. p = 0 gives +infinity and
		/// p = 2 gives -infinity; other values outside the range throw.
		/// </summary>
		public static double ComplimentInverse(double p)
		{
			if (p <= 0.0 || p >= 2.0)
			{
				if (p == 0.0)
				{
					return double.PositiveInfinity;
				}
				if (p == 2.0)
				{
					return double.NegativeInfinity;
				}
				throw new ArgumentOutOfRangeException("p", p, "p must lie between 0 and 2.");
			}
			double pp = (p < 1.0) ? p : (2.0 - p);
			double t = System.Math.Sqrt(-2.0 * System.Math.Log(pp / 2.0));
			// Rational first guess, then Newton steps on erfc(x) - pp; d/dx erfc(x) = -2/sqrt(pi) e^(-x^2).
			double x = -0.70711 * ((2.30753 + t * 0.27061) / (1.0 + t * (0.99229 + t * 0.04481)) - t);
			for (int i = 0; i < 3; i++)
			{
				double error = Compliment(x) - pp;
				x += error / (1.1283791670955126 * System.Math.Exp(0.0 - x * x) - x * error);
			}
			return (p < 1.0) ? x : (0.0 - x);
		}
	}
}
