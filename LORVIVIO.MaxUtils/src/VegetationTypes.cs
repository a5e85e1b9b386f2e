namespace LORVIVIO.MaxUtils
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Xml.Serialization;

	using LORVIVIO.Base.Math;

	/// <summary>
	/// Colour that marks a vegetation definition in the colour-map tiles (alpha is not part of
	/// the match).
	/// </summary>
	public class VegetationColor
	{
		[XmlAttribute("Red")]
		public int Red;

		[XmlAttribute("Green")]
		public int Green;

		[XmlAttribute("Blue")]
		public int Blue;

		public VegetationColor()
		{
		}

		public VegetationColor(int red, int green, int blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}
	}

	/// <summary>
	/// A set of colour-map tiles: its name, how its objects are dropped and the folder of its
	/// tiles (environment variables are expanded on load).
	/// </summary>
	public class VegetationCategory
	{
		[XmlAttribute("Name")]
		public string Name;

		[XmlElement("DropType")]
		public string DropType;

		[XmlElement("TexturePath")]
		public string TexturePath;
	}

	/// <summary>
	/// An object that the painter places where its category's tiles show its colour.
	/// </summary>
	public class VegetationDefinition
	{
		[XmlAttribute("Name")]
		public string Name;

		[XmlElement("Category")]
		public string Category;

		[XmlElement("Color")]
		public VegetationColor Color;

		/// <summary>
		/// Index of Category in the data's category list, set on load.
		/// </summary>
		[XmlIgnore]
		public int CategoryIndex;

		public VegetationDefinition()
		{
			Color = new VegetationColor();
		}

		/// <summary>
		/// The definition's name, as written into the dropped reference lists.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// One placed object: its definition, and its scale and rotation in the range 0..1.
	/// </summary>
	public class VegetationInstance
	{
		public VegetationDefinition Definition { get; private set; }

		public float Scale { get; private set; }

		public float Rotation { get; private set; }

		public VegetationInstance(VegetationDefinition definition, float scale, float rotation)
		{
			Definition = definition;
			Scale = scale;
			Rotation = rotation;
		}
	}

	/// <summary>
	/// One loaded colour-map tile; SectionStart is the world XY of its corner (row along Y,
	/// column along X, TextureSize * PixelResolution world units a tile).
	/// </summary>
	public class VegetationTexture
	{
		public int Row { get; private set; }

		public int Col { get; private set; }

		public Bitmap Texture { get; private set; }

		public Vector2f SectionStart { get; private set; }

		public VegetationTexture(int row, int col, Bitmap texture, TextureBounds bounds)
		{
			Row = row;
			Col = col;
			Texture = texture;
			float tileSize = bounds.TextureSize * bounds.PixelResolution;
			SectionStart = new Vector2f(bounds.MinBounds.X + (col * tileSize), bounds.MinBounds.Y + (row * tileSize));
		}
	}

	/// <summary>
	/// The pixels already used in one tile (X is its row, Y its column): U to the V values used.
	/// </summary>
	public class RegisteredPixels : Dictionary<int, List<int>>
	{
		public int X { get; private set; }

		public int Y { get; private set; }

		public RegisteredPixels(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
