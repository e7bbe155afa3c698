using Avalonia.Controls;
using Avalonia.Media;
using AldeZa.Models;
using AldeZa.Services;

namespace AldeZa.UserControls
{
	public partial class CameraPoints : UserControl
	{
	}
}
