/*
 * Validates strings before they are used as a local path or a URI. Each method throws
 * ArgumentException when it rejects the input and otherwise returns the trimmed input.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

public static class SecurePathSanitizer
{
    // Sanitization of local file paths
    public static string SanitizeLocalPath(string inputPath)
    {
        if (string.IsNullOrWhiteSpace(inputPath))
            throw new ArgumentException("Input path cannot be empty.");

        // The length is checked before trimming, so surrounding spaces count toward the 255 limit.
        if (inputPath.Length > 255)
            throw new ArgumentException("Input path exceeds maximum length.");

        if (inputPath.Contains(".."))
            throw new ArgumentException("Input path cannot contain '..'.");

        // Separators and colons are rejected, so only a bare name passes: "report.txt" is
        // accepted, while "C:\temp" or "a/b" is refused.
        if (Regex.IsMatch(inputPath, @"[<>:\""/\\|?*]"))
            throw new ArgumentException("Input path contains invalid characters.");

        return inputPath.Trim();
    }

    // Whitelist-based URI sanitization
    public static string SanitizeUri(string inputUri)
    {
        if (string.IsNullOrWhiteSpace(inputUri))
            throw new ArgumentException("URI cannot be empty.");

        var trimmedInput = inputUri.Trim();

        // Apply a whitelist for allowed characters
        if (Regex.IsMatch(trimmedInput, @"[^a-zA-Z0-9:/?&=#._-]"))
            throw new ArgumentException("URI contains invalid characters.");

        // Only absolute URIs pass, so a relative "/a/b" is rejected.
        if (!Uri.IsWellFormedUriString(trimmedInput, UriKind.Absolute))
            throw new ArgumentException("URI is not well-formed.");

        return trimmedInput;
    }
}
