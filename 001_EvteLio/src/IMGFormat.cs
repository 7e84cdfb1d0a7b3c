/// <summary>
/// Image file formats to choose from: TGA or JPG.
/// </summary>
public enum IMGFormat
{
	Tga,
	Jpg
}
