/*
 * Converts JPEG, PNG and GIF images to WebP with SkiaSharp, either one file or a whole folder.
 * ConvertImageToWebp decodes, optionally resizes and encodes a single image, and reports any
 * failure as false instead of throwing. ConvertDirectory sends each matching top-level file of a
 * folder through it one after another and collects a result per file.
 * ConvertAllImagesInDirectoryAsync reduces that list to one success flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Avalonia.Media; // Gradient Types
using Avalonia.Controls;
using Material.Icons;
using Avalonia.Collections;
using AldeZa.ViewModels;
using AldeZa;
using AldeZa.Models;
using Microsoft.VisualBasic;
using System.Text.Json;
using Avalonia.Media.Imaging;
using SkiaSharp;
using System.Diagnostics;
using Avalonia.Threading;

namespace AldeZa.Services
{
    public class BatchWebPConverter
    {
        public static async Task<bool> ConvertImageToWebp(string sourcePath, string destinationPath, int quality = 80, int? width = null, int? height = null)
        {
            try
            {
                // Load the image
                using var bmp = SkiaSharp.SKBitmap.Decode(sourcePath);
                
                // Decode returns null for unreadable or unsupported input, so this returns false
                // before any directory or output file is created.
                if (bmp == null)
                    return false;

                // Ensure destination directory exists
                var destDir = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                // Convert to WebP using SkiaSharp
                using var outputStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write);
                
                return await Task.Run(() =>
                {
                    // Calculate resize if needed
                    var resizeWidth = width ?? 0;
                    var resizeHeight = height ?? 0;

                    // Each axis falls back to the source size on its own when its value is missing
                    // or not positive, so the aspect ratio is not kept: a 1920x1080 image with
                    // width 800 and no height becomes 800x1080.
                    using var resizedBitmap = bmp.Resize(
                        new SkiaSharp.SKSizeI(resizeWidth > 0 ? resizeWidth : bmp.Width, 
                                              resizeHeight > 0 ? resizeHeight : bmp.Height),
                        SkiaSharp.SKFilterQuality.High);
                    // Nothing is written when the resize fails, which counts as a failed conversion.
                    if (resizedBitmap == null)
                        return false;

                    using var skImage = SkiaSharp.SKImage.FromBitmap(resizedBitmap);

                    // Encode to WebP
                    using (var encoder = skImage.Encode(SkiaSharp.SKEncodedImageFormat.Webp, quality))
                    {
                        encoder.SaveTo(outputStream);
                    }
                    return true;
                });
            }
            catch (Exception ex)
            {
                // Exceptions from decoding, file access or the encoding task all end here as
                // false, since the awaited task rethrows them.
                System.Diagnostics.Debug.WriteLine($"WebP conversion failed: {ex.Message}");
                return false;
            }
        }

        public static async Task<List<(string sourcePath, bool success)>> ConvertDirectory(string sourceDir, string destDir, int quality = 80)
        {
            var results = new List<(string sourcePath, bool success)>();

            if (!Directory.Exists(sourceDir))
                return results;

            // Get all image files
            var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
            // The default search covers only the top folder, and ToLower makes the extension test
            // case-insensitive, so "photo.PNG" is included.
            var imageFiles = Directory.EnumerateFiles(sourceDir, "*.*")
                .Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLower()));

            foreach (var file in imageFiles)
            {
                var relativePath = Path.GetRelativePath(sourceDir, file);
                // Because only top-level files are found, the relative path is just the file name,
                // giving destDir/photo.webp. Both a.jpg and a.png map to a.webp, and whichever is
                // converted later replaces the other.
                var destPath = Path.Combine(destDir, Path.ChangeExtension(relativePath, ".webp"));

                var success = await ConvertImageToWebp(file, destPath, quality);
                results.Add((file, success));
            }

            return results;
        }

        public static async Task<bool> ConvertAllImagesInDirectoryAsync(string sourceDir, string destDir, int quality = 80)
        {
            try
            {
                var results = await ConvertDirectory(sourceDir, destDir, quality);
                // An empty or missing folder gives no results and so counts as failure, as does
                // any single failed file.
                return results.Count > 0 && results.All(r => r.success);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Conversion error: {ex.Message}");
                return false;
            }
        }
    }
}
