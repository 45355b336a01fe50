/*
 * Loads two logos from Resources/Icons next to this assembly, each at most once through Lazy. A
 * missing folder, a missing file or a read error yields null, and that null is cached too, so
 * callers must cope with absent logos. The SVG passes through InlineSvgStyles before it is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LUX.Utils;

namespace LUX.Core.Reports
{
    /// <summary>
    /// Loads brand logos for PDF reports from the plugin Resources/Icons folder.
    /// </summary>
    internal static class ReportAssets
    {
        private static readonly Lazy<byte[]> _luxLogoPng = new Lazy<byte[]>(
            () => TryReadBytes("lux_logo-live_RGB.png"));

        private static readonly Lazy<string> _dralevoSvg = new Lazy<string>(() =>
        {
            string src = TryReadText("dralevo_logo.svg");
            return src is null ? null : InlineSvgStyles(src);
        });

        public static byte[] LuxLogoPng => _luxLogoPng.Value;

        public static string DralevoSvg => _dralevoSvg.Value;

        private static string IconsDirectory()
        {
            string dir = Path.GetDirectoryName(typeof(ReportAssets).Assembly.Location);
            return string.IsNullOrEmpty(dir)
                ? null
                : Path.Combine(dir, "Resources", "Icons");
        }

        /// <summary>Translates the SVG's CSS class fill rules into fill attributes
        /// and removes the style block.</summary>
        private static string InlineSvgStyles(string svg)
        {
            // Only the first style block is read; an SVG without one is returned unchanged.
            var styleMatch = Regex.Match(svg, @"<style[^>]*>(.*?)</style>", RegexOptions.Singleline);
            if (!styleMatch.Success) return svg;

            var classFills = new Dictionary<string, string>();
            // Takes the fill of each class rule, so .cls-1{fill:#1d1d1b;} maps cls-1 to #1d1d1b; a
            // later rule for the same class wins.
            foreach (Match rule in Regex.Matches(
                         styleMatch.Groups[1].Value, @"\.([A-Za-z0-9_-]+)\s*\{[^}]*?fill:\s*([^;}\s]+)",
                         RegexOptions.Singleline))
            {
                classFills[rule.Groups[1].Value] = rule.Groups[2].Value;
            }

            string result = svg;
            // Replacement is literal, so only attributes written exactly as class="name" with a
            // single class are converted; other class attributes stay as they are.
            foreach (var kv in classFills)
                result = result.Replace("class=\"" + kv.Key + "\"", "fill=\"" + kv.Value + "\"");

            return Regex.Replace(result, @"<style[^>]*>.*?</style>", string.Empty,
                                 RegexOptions.Singleline);
        }

        private static byte[] TryReadBytes(string fileName)
        {
            try
            {
                string dir = IconsDirectory();
                if (dir == null)
                    return null;
                string path = Path.Combine(dir, fileName);
                // A missing file returns null without logging; only exceptions are logged.
                return File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn($"[Report] Could not load asset '{fileName}': {ex.Message}");
                return null;
            }
        }

        private static string TryReadText(string fileName)
        {
            try
            {
                string dir = IconsDirectory();
                if (dir == null)
                    return null;
                string path = Path.Combine(dir, fileName);
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
            catch (Exception ex)
            {
                SimpleLogger.Warn($"[Report] Could not load asset '{fileName}': {ex.Message}");
                return null;
            }
        }
    }
}
