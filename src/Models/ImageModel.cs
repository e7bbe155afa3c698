/*
 * Holds an image's path and its display size, 200 by 150 by default.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;

using System.Security.Cryptography;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AldeZa.Models;

public partial class ImageModel : ObservableObject
{
    [ObservableProperty]
    private int _width = 200;

    [ObservableProperty]
    private int _height = 150;

    /// <summary>
    /// This is a plain property, so setting it raises no change notification.
    /// </summary>
    public string Path { get; set; } = string.Empty;
}
