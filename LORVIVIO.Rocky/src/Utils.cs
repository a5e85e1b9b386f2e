/*
 * Reads and changes game state (player position and heading, camera rotation, entity selection)
 * over a local HTTP interface on a fixed port, and formats points and integers for display. Every
 * request goes through GameSendRestRequest, which sends a GET to a path-and-query string and
 * returns the body as text. The getters split that comma-separated reply and parse numbers with
 * the invariant culture, and their HTTP errors reach the caller. The async void setters are
 * fire-and-forget and swallow HTTP and cancellation failures.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace LORVIVIO.Rocky
{
	public class Utils
	{
		private const int DEFAULT_REST_API_PORT = 7890;
		/// <summary>
		/// One static client is reused for every request.
		/// </summary>
		private static readonly HttpClient client = new HttpClient();

		public class PlayerInfo
		{
			public System.Windows.Media.Media3D.Point3D PlayerPosition;
			public System.Windows.Media.Media3D.Point3D CameraPosition;
			public System.Windows.Media.Media3D.Point3D CameraDirection;
		};

		public static string ToString(System.Windows.Media.Media3D.Point3D pos)
		{
			return string.Format("({0:0.0}, {1:0.0}, {2:0.0})", pos.X, pos.Y, pos.Z);
		}

		public static string ToString(int val)
		{
			// The n0 format groups digits using the current culture, and commas become spaces, so
			// 1234567 gives "1 234 567" where the separator is a comma.
			return $"{val:n0}".Replace(',', ' ');
		}

        public static async void WarpToLocationInGame(IPAddress ip, System.Windows.Media.Media3D.Point3D pos, double heading = 0.0)
        {
            try
            {
                // Invariant formatting keeps a dot as the decimal separator in any locale, with at
                // most three decimals, so 12.34567 is sent as 12.346.
                await GameSendRestRequest(ip, FormattableString.Invariant($"Player/Warp?x={pos.X:0.###}&y={pos.Y:0.###}&z={pos.Z:0.###}&h={heading:0.###}"));
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
            }
        }

        public static async void GamePickerEntitySelect(IPAddress ip, ulong entityID)
		{
			try
			{
				await GameSendRestRequest(ip, $"Entity/Select?id={entityID}");
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
			{
			}
		}

		private static bool TryParse(string strX, string strY, string strZ, out System.Windows.Media.Media3D.Point3D point)
		{
			var x = 0.0;
			var y = 0.0;
			var z = 0.0;
			// Parsing short-circuits, so if X fails, y and z stay 0 and a partly filled point is
			// still returned alongside false.
			var result = double.TryParse(strX, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(strY, NumberStyles.Float, CultureInfo.InvariantCulture, out y) && double.TryParse(strZ, NumberStyles.Float, CultureInfo.InvariantCulture, out z);

			point = new System.Windows.Media.Media3D.Point3D(x, y, z);
			return result;
		}

		public class PlayerLocation
		{
			public System.Windows.Media.Media3D.Point3D Position;
			public double Heading;
		}

		public static async Task<PlayerLocation> GameGetPlayerLocation(IPAddress ip)
		{
			var response = await GameSendRestRequest(ip, "Player/Location");
			PlayerLocation pl = new PlayerLocation();
			if (!string.IsNullOrWhiteSpace(response))
			{
				var tokens = response.Split(new char[] { ',' });
				if (tokens.Length >= 3)
				{
					// The parse result is ignored, so a bad reply leaves Position at zeros or
					// partly parsed.
					TryParse(tokens[0], tokens[1], tokens[2], out pl.Position);
				}
				if (tokens.Length >= 10)
				{
					// Heading is the tenth field; with fewer than ten fields it stays 0.
					double.TryParse(tokens[9], NumberStyles.Float, CultureInfo.InvariantCulture, out pl.Heading);
				}
			}
			return pl;
		}

		public class CamRotation
		{
			public double Heading;
			public double Pitch;

			/// Returns string in format: (Heading, Pitch)
			public override string ToString()
			{
				return $"({Heading:0.###}, {Pitch:0.###})";
			}
		};

		public static async Task<CamRotation> GameGetCameraRotation(IPAddress ip)
		{
			var response = await GameSendRestRequest(ip, "CameraControl/GetRotation");
			if (!string.IsNullOrWhiteSpace(response))
			{
				var tokens = response.Split(new char[] { ',' });
				var rot = new CamRotation();
				if (tokens.Length >= 2 &&
					double.TryParse(tokens[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rot.Heading) &&
					double.TryParse(tokens[1], NumberStyles.Float, CultureInfo.InvariantCulture, out rot.Pitch))
				{
					return rot;
				}
			}
			// Null covers an empty reply, fewer than two fields, or either value failing to parse.
			return null;
		}

		public static async void GameSetCameraRotation(IPAddress ip, CamRotation rotation)
		{
			try
			{
				await GameSendRestRequest(ip, FormattableString.Invariant($"CameraControl/SetRotation?h={rotation.Heading:0.###}&p={rotation.Pitch:0.###}"));
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
			{
			}
		}

		private static async Task<string> GameSendRestRequest(IPAddress ip, string msg)
		{
			var url = $"http://{ip}:{DEFAULT_REST_API_PORT}/{msg}";

			// The status code is not checked, so the body of any response is returned.
			using (HttpResponseMessage response = await client.GetAsync(url))
			{
				return await response.Content.ReadAsStringAsync();
			}
		}
	}

}
