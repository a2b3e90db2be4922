namespace UWDataImport.Presentation;

/// <summary>
/// The settings of the carved stone look. Colours are 0xRRGGBB; positions,
/// radii, stops, shade, strength, contrast and shadow are in thousandths.
/// </summary>
public sealed class UWStoneLook
{
  /// <summary>
  /// In thousandths 1000 is whole: CentreX 300 is 30% across. Radius and TorchRadius are divisors,
  /// so neither may be 0.
  /// </summary>
  public int Light;
  public int Middle;
  public int Dark;
  public int MiddleAt;
  public int CentreX;
  public int CentreY;
  public int Radius;
  public int Shade;
  public int TorchInner;
  public int TorchInnerAlpha;
  public int TorchOuter;
  public int TorchOuterAlpha;
  public int TorchOuterAt;
  public int TorchX;
  public int TorchY;
  public int TorchRadius;
  public int TorchStrength;
  public int CloudSeed;
  public int CloudCells;
  public int CloudOctaves;
  public int CloudContrast;
  public int CloudShadow;
  public int GrainSeed;
  public int GrainAlpha;
}
