using System;

namespace WestModel
{
/// <summary>
///     Semantic versioning (http://semver.org) implementation, without pre-release and build metadata fields.
/// </summary>
public class SemVer : IComparable<SemVer>
{
    /// <summary>
    ///     Major version - incompatible API changes.
    /// </summary>
    public int Major;

    /// <summary>
    ///     Minor version - backwards-compatible functionality.
    /// </summary>
    public int Minor;

    /// <summary>
    ///     Patch version - backwards-compatible bug fixes.
    /// </summary>
    public int Patch;

    public static char VersionSeparator = '.';
    public static char LabelSeparator = '-';

    public string Label;

    /// <summary>
    /// Text after the first '-' becomes Label. Missing or non-numeric parts stay 0. "1.4-beta"
    /// gives 1, 4, 0 with Label "beta". Null or empty input leaves everything at 0 and Label null.
    /// </summary>
    public SemVer(string version)
    {
        if (string.IsNullOrEmpty(version))
            return;
        //Remove label if present
        var i = version.IndexOf(LabelSeparator);
        if (i != -1)
        {
            Label = version.Substring(i + 1);
            version = version.Remove(i);
        }

        var tokens = version.Split(VersionSeparator);
        if (tokens.Length >= 1)
            int.TryParse(tokens[0], out Major);
        if (tokens.Length >= 2)
            int.TryParse(tokens[1], out Minor);
        if (tokens.Length >= 3)
            int.TryParse(tokens[2], out Patch);
    }

    /// <summary>
    /// Label is ignored, so "1.2.3-rc" compares equal to "1.2.3". other must not be null.
    /// </summary>
    public int CompareTo(SemVer other)
    {
        if (Major > other.Major)
            return 1;
        if (Major < other.Major)
            return -1;
        if (Minor > other.Minor)
            return 1;
        if (Minor < other.Minor)
            return -1;
        if (Patch > other.Patch)
            return 1;
        if (Patch < other.Patch)
            return -1;
        return 0;
    }

   
}
}
