/*
 * Version and installer file name constants; assemblies that reference them copy these values in
 * when they are compiled.
 */
using System;

namespace DorneNia.Types
{
  public class SydaFenInfo
  {
    public const int
      Version = 20;

    public const string MsiFile =
      "SydaFen.msi";
  }
}
