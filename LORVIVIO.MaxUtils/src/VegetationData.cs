namespace LORVIVIO.MaxUtils
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;

	using LORVIVIO.Base.Math;

	/// <summary>
	/// Holds the vegetation settings read from XML, plus the colour-map tiles loaded for one region
	/// and the pixels already used in it. Per-tile lookups go through FirstLayer, so RegisterPixel
	/// and IsPixelRegistered only work after LoadTexturesFromBound or LoadTexture.
	/// </summary>
	public class VegetationData {

		/// <summary>
		/// This is the version read from the file. m_CurrentVersion is the format this code writes.
		/// </summary>
		[XmlAttribute("Version")]
		public int m_Version;

		[XmlElement("TextureFilePrefix")]
		public string TextureFilePrefix;

		[XmlElement("SecondLayerDirectory")]
		public string SecondLayerDirectory;

		[XmlElement("TextureExtension")]
		public string TextureExtension;

		[XmlElement("RandomizeScaleAndDensity")]
		public bool RandomizeScaleAndDensity = true;

		[XmlElement("MaxAngle")]
		public float MaxAngle = -1;

		private float MaxPositionOffset;

		public TextureBounds Bounds;

		[XmlArrayItem("Category")]
		[XmlArray("Categories")]
		public List<VegetationCategory> Categories;

		[XmlArray("Definitions")]
		[XmlArrayItem("Definition")]
		public List<VegetationDefinition> Definitions;

		[XmlIgnore]
		public VegetationInstance LastInstance = null;

		private int SelectedCategoryIndex = 0;

		private List<VegetationTexture> FirstLayer;

		private List<VegetationTexture> SecondLayer;

		private List<RegisteredPixels> RegisteredLists;

		private string m_LastError = null;

		private int m_CurrentVersion = 1;

		public VegetationData()
		{
			Bounds = new TextureBounds();
			Definitions = new List<VegetationDefinition>();
			Categories = new List<VegetationCategory>();
			RegisteredLists = new List<RegisteredPixels>();
			FirstLayer = new List<VegetationTexture>();
			SecondLayer = new List<VegetationTexture>();
		}

		/// <summary>
		/// Gets the version stored in the file
		/// </summary>
		public int GetVersion()
		{
			return m_Version;
		}

		/// <summary>
		/// Gets the current version of the data format
		/// </summary>
		public int GetCurrentVersion()
		{
			return m_CurrentVersion;
		}

		/// <summary>
		/// Gets the last error message
		/// </summary>
		public string GetLastError()
		{
			return m_LastError;
		}

		/// <summary>
		/// Sets the selected category index
		/// </summary>
		public void SetSelectedCategoryIndex(int categoryIndex)
		{
			// Out-of-range indices are ignored, and the current selection stays.
			if(categoryIndex < 0 || categoryIndex >= Categories.Count)
			{
				return;
			}

			SelectedCategoryIndex = categoryIndex;
		}

		/// <summary>
		/// Gets the categories in the data object
		/// </summary>
		public string[] GetCategories()
		{
			List<string> categoryList = new List<string>();

			foreach (VegetationCategory category in this.Categories)
			{
				categoryList.Add(category.Name);
			}

			return categoryList.ToArray();
		}

		/// <summary>
		/// Returns the drop type for an category.
		/// </summary>
		public string GetDropType(int index)
		{
			return this.Categories[index].DropType;
		}

		/// <summary>
		/// Retrieves the max angle stored in the file
		/// </summary>
		public float GetMaxAngle()
		{
			return this.MaxAngle;
		}

		/// <summary>
		/// Parses the XML file specified to create the vegetation data object.
		/// </summary>
		public static VegetationData Load(string filename)
		{
			StreamReader streamReader = null;

			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(VegetationData));
				streamReader = new StreamReader(filename);
				VegetationData data = (VegetationData)serializer.Deserialize(streamReader);
				streamReader.Close();

				// Validate some values have been set
				if (String.IsNullOrWhiteSpace(data.TextureFilePrefix))
				{
					Console.WriteLine("Unable to find texture file prefix!");
					return null;
				}

				if (String.IsNullOrWhiteSpace(data.TextureExtension))
				{
					Console.WriteLine("Unable to find texture extension node!");
					return null;
				}

				// TextureSize is the divisor in InitializeData, so it must be positive before that
				// runs.
				if (data.Bounds.TextureSize <= 0.0f)
				{
					Console.WriteLine("Invalid bounds texture size.  Must be greater than zero!");
					return null;
				}

				data.InitializeData();
	
				return data;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				if (streamReader != null)
					streamReader.Close();
				return null;
			}
		}

		/// <summary>
		/// Calculates some data values.
		/// </summary>
		private void InitializeData()
		{
			// Expand any environment variables
			this.TextureFilePrefix = Environment.ExpandEnvironmentVariables(this.TextureFilePrefix);

			float textureWidth = this.Bounds.MaxBounds.X - this.Bounds.MinBounds.X;
			float textureHeight = this.Bounds.MaxBounds.Y - this.Bounds.MinBounds.Y;

			// The casts truncate, so a part tile at the far edge is not counted. For example, a
			// width of 4100 with TextureSize 512 and PixelResolution 1 gives 8.
			int maxRowIndex = (int)(textureHeight / (this.Bounds.TextureSize * this.Bounds.PixelResolution));
			int maxColIndex = (int)(textureWidth / (this.Bounds.TextureSize * this.Bounds.PixelResolution));
			this.Bounds.MaxRowIndex = maxRowIndex;
			this.Bounds.MaxColIndex = maxColIndex;

			// Half a pixel, so a random offset of r * PixelResolution - MaxPositionOffset with r
			// in [0,1) spans [-res/2, res/2) around the pixel centre. For example, res 2 gives
			// offsets in [-1, 1).
			MaxPositionOffset = Bounds.PixelResolution / 2.0f;

			// Default the selected category to 0
			SelectedCategoryIndex = 0;

			// Category paths may contain environment variables, so they are expanded once here,
			// before any tile file names are built.
			foreach (VegetationCategory category in this.Categories)
				category.TexturePath = Environment.ExpandEnvironmentVariables(category.TexturePath);

			// Connect the definition category index to the category list
			foreach (VegetationDefinition definition in this.Definitions)
			{
				bool foundCategory = false;
				string definitionCategoryName;
				for (int i = 0; i < this.Categories.Count; ++i)
				{
					definitionCategoryName = this.Categories[i].Name;
					// Category names are matched ignoring case.
					if (String.Compare(definition.Category, definitionCategoryName, true) == 0)
					{
						definition.CategoryIndex = i;
						foundCategory = true;
						break;
					}
				}

				// If we didn't find the category , default to the invalid index
				if (!foundCategory)
				{
					// Categories.Count is never a valid selected index, because
					// SetSelectedCategoryIndex keeps it below Count. GetObjectFromPixel therefore
					// never returns a definition whose category name matched nothing.
					definition.CategoryIndex = this.Categories.Count;
				}
			}
		}

		/// <summary>
		/// Loads one texture in the bounds and retrieves the first part where a pixel
		/// is located.
		/// </summary>
		public VegetationTexture LoadTexture(int textureRowIndex, int textureColIndex)
		{
			Console.WriteLine("Loading texture (" + textureRowIndex + ", "+ textureColIndex + ")");

			VegetationTexture firstLocatedTexture = null;
			// The name is prefix + two-digit row + "_" + two-digit column + "." + extension. For
			// example, prefix veg_, row 3, column 12 and extension png give veg_03_12.png.
			String firstLayerTextureFilename = Path.Combine(this.Categories[SelectedCategoryIndex].TexturePath, this.TextureFilePrefix)+ String.Format("{0:00}", textureRowIndex) + "_" + String.Format("{0:00}", textureColIndex) + "." + this.TextureExtension;
			if (File.Exists (firstLayerTextureFilename)) 
			{
				FileStream firstLayerTextureFileStream = new FileStream (firstLayerTextureFilename, FileMode.Open, FileAccess.Read);
				Bitmap bitmap = new Bitmap (firstLayerTextureFileStream);
				VegetationTexture firstLayerTexture = new VegetationTexture (textureRowIndex, textureColIndex, bitmap, Bounds);
				FirstLayer.Add (firstLayerTexture);

				firstLocatedTexture = firstLayerTexture;
			
				firstLayerTextureFileStream.Close();
			}
			else
			{
				Console.WriteLine("First layer vegetation texture " + firstLayerTextureFilename + " could not be found!");
			}

			// The second layer uses the same file name inside SecondLayerDirectory under the
			// category path.
			string secondLayerTextureFilename = Path.Combine(this.Categories[SelectedCategoryIndex].TexturePath, this.SecondLayerDirectory, this.TextureFilePrefix) + String.Format("{0:00}", textureRowIndex) + "_" + String.Format("{0:00}", textureColIndex) + "." + this.TextureExtension;
			if (File.Exists (secondLayerTextureFilename)) 
			{
				FileStream secondLayerTextureFileStream = new FileStream (secondLayerTextureFilename, FileMode.Open, FileAccess.Read);
				Bitmap bitmap = new Bitmap (secondLayerTextureFileStream);
				VegetationTexture secondLayerTexture = new VegetationTexture (textureRowIndex, textureColIndex, bitmap, Bounds);
				SecondLayer.Add (secondLayerTexture);

				secondLayerTextureFileStream.Close();
			}
			else
			{
				Console.WriteLine("Second layer texture " + secondLayerTextureFilename + " could not be found!");
			}

			RegisteredPixels pixelList = new RegisteredPixels (textureRowIndex, textureColIndex);
			RegisteredLists.Add (pixelList);

			// Returns null when the first layer is missing, even if the second layer was loaded.
			return firstLocatedTexture;
		}

		/// <summary>
		/// Loads all the textures required in the bounds specified.
		/// </summary>
		/// <returns>
		/// True if the bounds given are found in the bounds specified by the definition file,
		/// false otherwise with the last error being set.
		/// </returns>
		public bool LoadTexturesFromBound(float minX, float minY, float maxX, float maxY)
		{
			// Fresh lists, so tiles from an earlier region are dropped.
			FirstLayer = new List<VegetationTexture>();
			SecondLayer = new List<VegetationTexture>();

			// Reloading discards every earlier registration.
			RegisteredLists.Clear();

			// Load all the textures that are in the bounds specified
			int minRowIndex, minColumnIndex, maxRowIndex, maxColumnIndex;
			GetIndexFromPoint(minX, minY, out minRowIndex, out minColumnIndex);
			// GetIndexFromPoint sets both indices to -1 when outside, so one test on each covers
			// the case.
			if (minRowIndex < 0 || minColumnIndex < 0)
			{
				this.m_LastError = "Minimum bounds specified is outside of the vegetation boundaries.";
				return false;
			}

			GetIndexFromPoint(maxX, maxY, out maxRowIndex, out maxColumnIndex);
			if (maxRowIndex < 0 || maxColumnIndex < 0)
			{
				this.m_LastError = "Maximum bounds specified is outside of the vegetation boundaries.";
				return false;
			}

			for (int rowIndex = minRowIndex; rowIndex <= maxRowIndex; ++rowIndex)
			{
				for (int colIndex = minColumnIndex; colIndex <= maxColumnIndex; ++colIndex)
				{
					LoadTexture(rowIndex, colIndex);
				}
			}

			return true;
		}

		/// <summary>
		/// Creates a vegetation instance for the pixel given and current category.
		/// </summary>
		public VegetationInstance CreateInstance(VegetationDefinition definition, Color pixel, Color secondPixel)
		{
			// Scale comes from the alpha of the first layer and rotation from the red of the
			// second. Both are divided by 255 into the range 0..1.
			float scalePixel = (float)pixel.A;
			float rotationPixel = (float)secondPixel.R;

			if (RandomizeScaleAndDensity)
			{
				Random random = new Random();
				// Random values run 0..254, so the randomised scale is at most 254/255, about
				// 0.996.
				scalePixel = (random.Next () % 255);
				rotationPixel = (random.Next () % 255);			
			}
			
			float scale = scalePixel / 255.0f;
			float rotation = rotationPixel / 255.0f;

			return new VegetationInstance(definition, scale, rotation);
		}

		/// <summary>
		/// Drops all the procedurals on the face specified.
		/// Note: The procedurals are dropped on a pixel by pixel basis.
		/// The plane is the face defined by the vertices.
		/// </summary>
		public void DropProceduralsOnFace(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3)
		{
			// Before we do anything , round the values to the nearest integer
			x1 = RoundNearest(x1);
			y1 = RoundNearest(y1);
			z1 = RoundNearest(z1);
			x2 = RoundNearest(x2);
			y2 = RoundNearest(y2);
			z2 = RoundNearest(z2);
			x3 = RoundNearest(x3);
			y3 = RoundNearest(y3);
			z3 = RoundNearest(z3);

			// First work out the bounding box we are currently dealing with by using all three vertices
			Vector3f faceV1 = new Vector3f(x1, y1, z1);
			Vector3f faceV2 = new Vector3f(x2, y2, z2);
			Vector3f faceV3 = new Vector3f(x3, y3, z3);
			Vector2f[] faceVertices = new Vector2f[3];
			faceVertices[0] = new Vector2f(faceV1.X, faceV1.Y);
			faceVertices[1] = new Vector2f(faceV2.X, faceV2.Y);
			faceVertices[2] = new Vector2f(faceV3.X, faceV3.Y);

			float minX = x1;
			if (x2 < minX)
				minX = x2;
			if (x3 < minX)
				minX = x3;
		
			float minY = y1;
			if (y2 < minY)
				minY = y2;
			if (y3 < minY)
				minY = y3;

			float maxX = x1;
			if (x2 > maxX)
				maxX = x2;
			if (x3 > maxX)
				maxX = x3;
		
			float maxY = y1;
			if (y2 > maxY)
				maxY = y2;
			if (y3 > maxY)
				maxY = y3;

			float zMin = z1;
			if (z2 < zMin)
				zMin = z2;
			if (z3 < zMin)
				zMin = z3;

			float zMax = z1;
			if (z2 > zMax)
				zMax = z2;
			if (z3 > zMax)
				zMax = z3;

			// Starting at the ceiling puts the sample points on whole-number coordinates when
			// PixelResolution is a whole number.
			float startX = (float)Math.Ceiling(minX);
			float startY = (float)Math.Ceiling(minY);


			// For every pixel in the box we are working with , check if it is in the face.
			Dictionary<VegetationDefinition, int> objectCount = new Dictionary<VegetationDefinition, int>();
			Dictionary<VegetationDefinition, VegetationInstance> definitionInstances = new Dictionary<VegetationDefinition, VegetationInstance>();

			// Here y walks the X range and x walks the Y range. Each point is passed as (y, x),
			// which is (X, Y).
			for (float y = startX; y <= maxX; y += Bounds.PixelResolution)
			{
				for (float x = startY; x <= maxY; x += Bounds.PixelResolution)
				{
					Vector2f currentVertex = new Vector2f(y, x);
					if (IsPointInPolygon(currentVertex, faceVertices))
					{
						// Grab the pixel and create the instance
                        System.Drawing.Color pixel = GetPixelFromVector(y, x, this.FirstLayer);
                        System.Drawing.Color secondPixel = GetPixelFromVector(y, x, this.SecondLayer);

						VegetationDefinition definition = GetObjectFromPixel(pixel);
						if (definition != null)
						{
							VegetationInstance instance = CreateInstance(definition, pixel, secondPixel);
							Plane facePlane = new Plane(faceV1, faceV2, faceV3);

							// Update the counts , so we know the objects that exist the most , so it can used as the last instance
							if (!objectCount.ContainsKey(definition))
							{
								objectCount.Add(definition, 1);
							}
							else
							{
								objectCount[definition] = objectCount[definition] + 1;
							}

							if (!definitionInstances.ContainsKey(definition))
							{
								definitionInstances.Add(definition, instance);
							}
						}

						// Register that we have already drop this pixel.
						RegisterPixel(y, x);
					}
				}
			}

			VegetationDefinition mostCountedDefinition = null;
			int maxCountValue = 0;
			// Strict > means that on a tie the first definition met in dictionary order wins.
			foreach (KeyValuePair<VegetationDefinition, int> countItem in objectCount)
			{
				if (countItem.Value > maxCountValue)
				{
					mostCountedDefinition = countItem.Key;
					maxCountValue = countItem.Value;
				}
			}

			if (mostCountedDefinition != null)
			{
				// LastInstance is the first instance created for the most frequent definition. It
				// is null when no pixel on the face matched a definition.
				this.LastInstance = definitionInstances[mostCountedDefinition];
			}
			else
			{
				this.LastInstance = null;
			}
		}

		/// <summary>
		/// Builds the procedural references for the unregistered pixels on the face specified.
		/// Note: Each entry holds the definition and a position on the face; the pixels used
		/// are registered.
		/// </summary>
		public String DropReferencesOnFace(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3)
		{
			// Before we do anything , round the values to the nearest integer
			x1 = RoundNearest(x1);
			y1 = RoundNearest(y1);
			z1 = RoundNearest(z1);
			x2 = RoundNearest(x2);
			y2 = RoundNearest(y2);
			z2 = RoundNearest(z2);
			x3 = RoundNearest(x3);
			y3 = RoundNearest(y3);
			z3 = RoundNearest(z3);

			// First work out the bounding box we are currently dealing with by using all three vertices
			Vector3f faceV1 = new Vector3f(x1, y1, z1);
			Vector3f faceV2 = new Vector3f(x2, y2, z2);
			Vector3f faceV3 = new Vector3f(x3, y3, z3);
			Vector2f[] faceVertices = new Vector2f[3];
			faceVertices[0] = new Vector2f(faceV1.X, faceV1.Y);
			faceVertices[1] = new Vector2f(faceV2.X, faceV2.Y);
			faceVertices[2] = new Vector2f(faceV3.X, faceV3.Y);

			float minX = x1;
			if (x2 < minX)
				minX = x2;
			if (x3 < minX)
				minX = x3;
		
			float minY = y1;
			if (y2 < minY)
				minY = y2;
			if (y3 < minY)
				minY = y3;

			float maxX = x1;
			if (x2 > maxX)
				maxX = x2;
			if (x3 > maxX)
				maxX = x3;
		
			float maxY = y1;
			if (y2 > maxY)
				maxY = y2;
			if (y3 > maxY)
				maxY = y3;

			float zMin = z1;
			if (z2 < zMin)
				zMin = z2;
			if (z3 < zMin)
				zMin = z3;

			float zMax = z1;
			if (z2 > zMax)
				zMax = z2;
			if (z3 > zMax)
				zMax = z3;

			float startX = (float)Math.Ceiling(minX);
			float startY = (float)Math.Ceiling(minY);

			// For every pixel in the box we are working with , check if it is in the face.
			String procInfo = null;

			for (float y = startX; y <= maxX; y += Bounds.PixelResolution)
			{
				for (float x = startY; x <= maxY; x += Bounds.PixelResolution)
				{
					Vector2f currentVertex = new Vector2f(y, x);
					// Registered pixels are skipped, so a pixel shared by neighbouring faces gets
					// only one reference.
					if (IsPointInPolygon(currentVertex, faceVertices) && !IsPixelRegistered(y, x))
					{
						// Grab the pixel and create the instance
						System.Drawing.Color pixel = GetPixelFromVector(y, x, this.FirstLayer);
						GetPixelFromVector(y, x, this.SecondLayer);

						VegetationDefinition definition = GetObjectFromPixel(pixel);
						if (definition != null)
						{
							Plane facePlane = new Plane(faceV1, faceV2, faceV3);
							Random random = new Random((int)(y + x));
							Vector2f randomEndPoint = new Vector2f();
							// Draws again until the jittered point lies inside the triangle. The
							// seed comes from the pixel position, so the same pixel gives the same
							// point on every run.
							do
							{
								randomEndPoint.X = (y + ((float)(random.NextDouble()) * this.Bounds.PixelResolution)) - this.MaxPositionOffset;
								randomEndPoint.Y = (x + ((float)(random.NextDouble()) * this.Bounds.PixelResolution)) - this.MaxPositionOffset;
							}
							while (!IsPointInPolygon(randomEndPoint, faceVertices));

							float randomZCoordinate = facePlane.GetZCoordinate(randomEndPoint.X, randomEndPoint.Y);
							// Keeps the plane height within the vertex heights of the face.
							if (randomZCoordinate < zMin)
							{
								randomZCoordinate = zMin;
							}
							else if (randomZCoordinate > zMax)
							{
								randomZCoordinate = zMax;
							}

							// The result is a flat comma list of name,x,y,z groups for each placed
							// reference. It stays null when nothing was placed.
							if (procInfo != null)
								procInfo += ",";
							procInfo += definition.ToString () + ",";
							procInfo += randomEndPoint.X + ",";
							procInfo += randomEndPoint.Y + ",";
							procInfo += randomZCoordinate;
                        }

						// Register that we have already drop this pixel.
						RegisterPixel(y, x);
					}
				}
			}

			return procInfo;
		}

		/// <summary>
		/// Gets the texture index for the position given.
		/// </summary>
		private void GetIndexFromPoint(float x, float y, out int rowIndex, out int colIndex)
		{
			float lengthFromMinimumBound = x - this.Bounds.MinBounds.X;
			float breadthFromMinimumBound = y - this.Bounds.MinBounds.Y;

			// The row comes from Y and the column from X. One tile covers TextureSize *
			// PixelResolution world units. For example, with TextureSize 512, PixelResolution 2
			// and MinBounds.X 0, x 2500 gives column 2500 / 1024 = 2.
			rowIndex = (int)(breadthFromMinimumBound / (this.Bounds.TextureSize * this.Bounds.PixelResolution));
			colIndex = (int)(lengthFromMinimumBound / (this.Bounds.TextureSize * this.Bounds.PixelResolution));

			// Both indices are set to -1 together, so callers may test either one.
			if ((rowIndex < 0) || (rowIndex > this.Bounds.MaxRowIndex) || (colIndex < 0) || (colIndex > this.Bounds.MaxColIndex))
			{
				rowIndex = -1;
				colIndex = -1;
			}
		}

		/// <summary>
		/// Gets the color from the specified texture type depending on whether the position is
		/// rendered on that texture.
		/// </summary>
        public System.Drawing.Color GetPixelFromVector(float x, float y, List<VegetationTexture> layer)
		{
			// Find out which index to set it on
			int rowIndex, colIndex;
			GetIndexFromPoint(x, y, out rowIndex, out colIndex);

			float xFromCorner;
			float yFromCorner;

			foreach (VegetationTexture texture in layer)
			{
				if ((texture.Row == rowIndex) && (texture.Col == colIndex))
				{
					xFromCorner = x - texture.SectionStart.X;
					yFromCorner = y - texture.SectionStart.Y;

					int paramU = (int)Math.Round(xFromCorner);
					int paramV = (int)Math.Round(yFromCorner);

					if ((paramU < 0) || (paramU >= texture.Texture.Width) || (paramV < 0) || (paramV >= texture.Texture.Height))
					{
						break;
					}

					// Bitmap row 0 is the top of the image, but V grows from the bottom of the
					// tile, so the row is flipped. For example, on a 512 high tile V 0 reads row
					// 511.
					return texture.Texture.GetPixel(paramU, texture.Texture.Height - paramV - 1);
				}
			}
            // An empty Color has R, G and B of 0, so it matches only a definition coloured black.
            System.Console.WriteLine("Vector (" + x + ", " + y + ") is outside of the current vegetation textures!");
			return new Color();
		}

		/// <summary>
		/// Registers a pixel at the value given , so it is not used again.
		/// </summary>
		public void RegisterPixel(float x, float y)
		{
			// Find out which index to set it on
			int rowIndex, colIndex;
			GetIndexFromPoint(x, y, out rowIndex, out colIndex);

			float xFromCorner;
			float yFromCorner;

			foreach (VegetationTexture texture in FirstLayer)
			{
				if ((texture.Row == rowIndex) && (texture.Col == colIndex))
				{
					xFromCorner = x - texture.SectionStart.X;
					yFromCorner = y - texture.SectionStart.Y;

					int paramU = (int)Math.Round(xFromCorner);
					int paramV = (int)Math.Round(yFromCorner);

					// LoadTexture adds a registered list for every tile it tries, even when the
					// file is missing, so a loaded tile always has one.
					RegisteredPixels pixelList = GetPixelList(texture.Row, texture.Col);
					// Each registered set maps U to a list of V values. The same V can be added
					// more than once.
					if (!pixelList.ContainsKey(paramU))
					{
						pixelList.Add(paramU, new List<int>());
					}

					// Set the V value on
					pixelList[paramU].Add(paramV);
				}
			}
		}

		/// <summary>
		/// Determines whether the pixel is registered or not.
		/// </summary>
		public Boolean IsPixelRegistered(float x, float y)
		{
			// Find out which index to set it on
			int rowIndex, colIndex;
			GetIndexFromPoint(x, y, out rowIndex, out colIndex);

			// If the index is outside of the bounds , still flag it taken since we cant process it anyway
			if (rowIndex < 0 || colIndex < 0)
			{
				return true;
			}

			float xFromCorner;
			float yFromCorner;

			foreach (VegetationTexture texture in FirstLayer)
			{
				if ((texture.Row == rowIndex) && (texture.Col == colIndex))
				{
					xFromCorner = x - texture.SectionStart.X;
					yFromCorner = y - texture.SectionStart.Y;

					int paramU = (int)Math.Round(xFromCorner);
					int paramV = (int)Math.Round(yFromCorner);

					RegisteredPixels pixelList = GetPixelList(texture.Row, texture.Col);
					if (pixelList.ContainsKey(paramU))
					{
						return pixelList[paramU].Contains(paramV);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Gets the registered pixel list for the texture index given.
		/// </summary>
		private RegisteredPixels GetPixelList(int x, int y)
		{
			foreach (RegisteredPixels pixelList in RegisteredLists)
			{
				if (pixelList.X == x && pixelList.Y == y)
				{
					return pixelList;
				}
			}

			return null;
		}

		/// <summary>
		/// Retrieves all the vertices for unregistered pixels in the bounds given which have definitions set.
		/// </summary>
		public Vector2f[] GetUnregisteredPixels(float minX, float minY, float maxX, float maxY)
		{
			List<Vector2f> pixelsList = new List<Vector2f>();

			foreach (VegetationTexture texture in FirstLayer)
			{
				RegisteredPixels pixelList = GetPixelList(texture.Row, texture.Col);

				// Skips the part of the tile that lies before the requested minimum.
				int startX = 0;
				if (texture.SectionStart.X < minX)
				{
					startX = (int)(minX - texture.SectionStart.X);
				}

				int startY = 0;
				if (texture.SectionStart.Y < minY)
				{
					startY = (int)(minY - texture.SectionStart.Y);
				}

				for (int x = startX; x < this.Bounds.TextureSize; ++x)
				{
					if (texture.SectionStart.X + x > maxX)
					{
						break;
					}

					for (int y = startY; y < this.Bounds.TextureSize; ++y)
					{
						if (texture.SectionStart.Y + y > maxY)
						{
							break;
						}

                        System.Drawing.Color pixel = GetPixelFromVector(texture.SectionStart.X + x, texture.SectionStart.Y + y, this.FirstLayer);
						VegetationDefinition definition = GetObjectFromPixel(pixel);

						// Only suggest pieces that are not yet registered
						if (definition != null)
						{
							if (!pixelList.ContainsKey(x) || !pixelList[x].Contains(y))
							{
								float xPosition = x + texture.SectionStart.X;
								float yPosition = y + texture.SectionStart.Y;
								pixelsList.Add(new Vector2f(xPosition, yPosition));
							}
						}
					}
				}
			}

			return pixelsList.ToArray();
		}

		/// <summary>
		/// Gets the definition object from the pixel color.
		/// </summary>
		public VegetationDefinition GetObjectFromPixel(System.Drawing.Color pixel)
		{
			//Take in account of the selected category
			foreach (VegetationDefinition definition in Definitions)
			{
				// Alpha is ignored in the match because it carries the scale value.
				if ((SelectedCategoryIndex == definition.CategoryIndex ) && (definition.Color.Red == pixel.R) && (definition.Color.Green == pixel.G) && (definition.Color.Blue == pixel.B))
				{
					return definition;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the color for the given definition.
		/// </summary>
		public Color GetColorFromDefinition(string definitionName)
		{
			foreach (VegetationDefinition definition in this.Definitions)
			{
				if (String.Compare(definition.Name, definitionName, true) == 0)
				{
					return Color.FromArgb(definition.Color.Red, definition.Color.Green, definition.Color.Blue);
				}
			}

			// An unknown name gives white, the same colour GenerateTexture uses for empty pixels.
			return Color.White;
		}

		/// <summary>
		/// Retrieves information on the position specified. This first checks if there are any 
		/// textures already loaded in that position and if not loads the texture.
		/// </summary>
		public String GetPixelInfo(float x, float y)
		{
			// Get the required indexes for the position
			int rowIndex, colIndex;
			GetIndexFromPoint(x, y, out rowIndex, out colIndex);

			// If the row/col values are outside the bounds , return invalid
			if (rowIndex < 0 || rowIndex > this.Bounds.MaxRowIndex || colIndex < 0 || colIndex > this.Bounds.MaxColIndex)
			{
                return "(" + x + ", " + y + ") is outside the vegetation bounds specified.";
			}

			// Try to find the texture that index
			VegetationTexture loadedTexture = null;
			foreach (VegetationTexture vegetationTexture in this.FirstLayer)
			{
				if (vegetationTexture.Row == rowIndex && vegetationTexture.Col == colIndex)
				{
					loadedTexture = vegetationTexture;
					break;
				}
			}

			if (loadedTexture == null)
			{
				loadedTexture = this.LoadTexture(rowIndex, colIndex);
			}

			// Still null after loading means the first-layer file for this tile was not found.
			if (loadedTexture == null)
			{
				return "(" + x + ", " + y + ") is outside the vegetation bounds.";
			}

			// Get the information required.
			string pixelInfo = "Texture Row/Col: (" + rowIndex + ", " + colIndex + ")\n";
			float xFromCorner = x - loadedTexture.SectionStart.X;
			float yFromCorner = y - loadedTexture.SectionStart.Y;

			int paramU = (int)Math.Round(xFromCorner);
			int paramV = (int)Math.Round(yFromCorner);

			// The range is checked here so an out-of-range point is reported in the result rather
			// than only on the console.
			if ((paramU < 0) || (paramU >= loadedTexture.Texture.Width) || (paramV < 0) || (paramV >= loadedTexture.Texture.Height))
			{
				pixelInfo += "Pixel Coordinate: Out of Range.\n";
				return pixelInfo;
			}

            System.Drawing.Color firstLayerPixel = GetPixelFromVector(x, y, this.FirstLayer);
			System.Drawing.Color secondLayerPixel = GetPixelFromVector(x, y, this.SecondLayer);
			VegetationDefinition def;

			// The reported coordinate is the flipped bitmap row, as used by GetPixel.
			pixelInfo += "Pixel Coordinate: (" + paramU + ", " + (loadedTexture.Texture.Height - paramV - 1) + ")\n";
			pixelInfo += "First Layer Color: (" + firstLayerPixel.R + ", " + firstLayerPixel.G + ", " + firstLayerPixel.B + ")\n";
			pixelInfo += "Second Layer Color: (" + secondLayerPixel.R + ", " + secondLayerPixel.G + ", " + secondLayerPixel.B + ")\n";

			def = GetObjectFromPixel(firstLayerPixel);
			if (def != null)
			{
				VegetationInstance instance = CreateInstance(def, firstLayerPixel, secondLayerPixel);
				pixelInfo += "Definition: " + def.Name + "  Scale: " + instance.Scale + "\n";
			}
			else
			{
				pixelInfo += "Definition: null\n";
			}

			return pixelInfo;
		}

		/// <summary>
		/// Fetches the file names for the textures in the bounds given.
		/// </summary>
		public String GetLoadedTexturesFromBound(float minX, float minY, float maxX, float maxY)
		{
			int minRowIndex, minColIndex, maxRowIndex, maxColIndex;
			GetIndexFromPoint(minX, minY, out minRowIndex, out minColIndex);
			if (minRowIndex < 0 || minColIndex < 0)
			{
				return "Minimum bounds specified is outside of the vegetation boundaries.";
			}

			GetIndexFromPoint(maxX, maxY, out maxRowIndex, out maxColIndex);
			if (maxRowIndex < 0 || maxColIndex < 0)
			{
				return "Maximum bounds specified is outside of the vegetation boundaries.";
			}

			// Load all the textures that are in the bounds specified
			String returnString = "";
			for (int rowIndex = minRowIndex; rowIndex <= maxRowIndex; ++rowIndex)
			{
				for (int colIndex = minColIndex; colIndex <= maxColIndex; ++colIndex)
				{
					returnString += (TextureFilePrefix + String.Format("{0:00}", rowIndex) + "_" + String.Format("{0:00}", colIndex) + "." + TextureExtension + "\n");
				}
			}

			return returnString;
		}

		/// <summary>
		/// Rounds a float to the nearest integer if it is near;y close to that
		/// integer.
		/// </summary>
		private float RoundNearest(float input)
		{
			// Work out if it is close to the next integer
			float remainder = Math.Abs(input - ((int)input));
			// Only values within 0.001 of a whole number snap. For example, 2.9995 becomes 3,
			// while 2.5 stays the same. For -2.9995 the cast gives -2, the remainder is 0.9995,
			// and it rounds to -3.
			bool closeToInteger = ((remainder < 0.001f) || (remainder > 0.999f));

			// Return the new value
			if (closeToInteger)
			{
				return (float)Math.Round(input);
			}
			else
			{
				return input;
			}
		}

		/// <summary>
		/// Determines if the point specified exists within the polygon.
		/// </summary>
		private bool IsPointInPolygon(Vector2f p, Vector2f[] poly)
		{
			bool returnValue = false;
			if (poly.Length < 3)
				return returnValue;

			Vector2f current = new Vector2f(poly [0].X, poly [0].Y);
			Vector2f p1 = new Vector2f();
			Vector2f p2 = new Vector2f();
			for (int i = 0; i < poly.Length; ++i)
			{
				p1.X = poly [i].X;
				p1.Y = poly [i].Y;

				if (i == (poly.Length - 1))
				{
					p2 = current;
				}
				else
				{
					p2 = poly [i + 1];
				}

				// This is a ray cast. Each edge whose half-open Y range contains p toggles the
				// result when it crosses to the left of p.
				if ((p1.Y <= p.Y && p2.Y >= p.Y) || (p2.Y <= p.Y && p1.Y >= p.Y))
				{
					//On a horizontal line
					if (p1.Y == p2.Y)
					{
						if ((p1.X <= p.X && p2.X >= p.X) || (p2.X <= p.X && p1.X >= p.X))
						{
							// A point lying on a horizontal edge counts as inside.
							return true;
						}
					}
					//on a vertical line , so it will always cross
					else if ((p1.X == p2.X) && (p1.X == p.X))
					{
						returnValue = !returnValue;
					}
				
					/* b represents the x value of where
					 * the horizontal test ray that is
					 * going through p intersects with 
					 * the line p1:p2
					 */
					float b = (float)(p1.X + (p.Y - p1.Y) / (p2.Y - p1.Y) * (p2.X - p1.X));

					if (b < p.X && ((p1.Y <= p.Y && p2.Y > p.Y) || (p2.Y <= p.Y && p1.Y > p.Y)))
					{
						returnValue = !returnValue;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Saves the current information in this object to the file specified.
		/// </summary>
		public void Save(string filename)
		{
			try
			{
				// Set the bounds to some values.
				this.Bounds.MinBounds.X = 4000;
				this.Bounds.MinBounds.Y = 4000;
				this.Bounds.MaxBounds.X = 4000;
				this.Bounds.MaxBounds.Y = 4000;

				// Add some temporary definitions
				VegetationDefinition definition = new VegetationDefinition();
				definition.Name = "TestObject_01";
				definition.Color = new VegetationColor(255,128,64);
				this.Definitions.Add(definition);
				this.Definitions.Add(definition);
				this.Definitions.Add(definition);
				this.Definitions.Add(definition);

				XmlSerializer serializer = new XmlSerializer(typeof(VegetationData));
            
				StreamWriter writeText = new StreamWriter(filename);
				serializer.Serialize(writeText, this);
				writeText.Close();
			}
			catch (Exception ex)
			{
                Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Generates a texture image that has all the pixels set with different
		/// colours.
		/// </summary>
		public void GenerateTexture(float distribution, string output)
		{
			// This function just takes 1024 textures and randomly sets pixels with
			// different colors
			int totalPixels = 1024 * 1024;
			// Each definition gets distribution * total / count pixels, and white gets the rest.
			// For example, 0.25 with 4 definitions gives 65536 each and 786432 white.
			int noDataPixels = (int)(distribution * totalPixels);
			int dataPixels = (int)(((float)totalPixels) * (1.0f - distribution));

			int targetPixels = noDataPixels / this.Definitions.Count;

			System.Drawing.Bitmap image = new System.Drawing.Bitmap(1024, 1024);

			List<int> pixelCount = new List<int>();
			pixelCount.Add(dataPixels);

			// Create a list of the pixels required for each
			foreach (VegetationDefinition def in this.Definitions)
			{
				pixelCount.Add(targetPixels);
			}

			Random rand = new Random();
			for (int y = 0; y < 1024; ++y)
			{
				for (int x = 0; x < 1024; ++x)
				{
					// Get a random definition
					System.Drawing.Color newColor = new Color();
					// Slot 0 is white, and slot i is Definitions[i - 1].
					int randomDef = rand.Next(pixelCount.Count);
					if (randomDef == 0)
					{
						newColor = System.Drawing.Color.FromArgb(255,255,255);
					}
					else
					{
						newColor = System.Drawing.Color.FromArgb(this.Definitions[randomDef - 1].Color.Red, this.Definitions[randomDef - 1].Color.Green, this.Definitions[randomDef - 1].Color.Blue);
					}

					// Flag the pixel colour and update the pixel count for that pixel
					if (pixelCount[randomDef] != 0)
					{
						image.SetPixel(y, x, newColor);
						--pixelCount[randomDef];
					}
				}
			}

			// Save the image
			image.Save(output);
		}
	}
}
