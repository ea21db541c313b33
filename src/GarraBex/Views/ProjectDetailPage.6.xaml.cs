using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;
using System.ComponentModel;
using System.Text.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using GarraBex.Models;
using GarraBex.Services;
using GarraBex.ViewModels;
using AppraisalLine = GarraBex.Models.AppraisalLine;
using SkiaSharp;
using Telerik.Maui.Controls.Compatibility.Data;
using EntryCompat = Telerik.Maui.Controls.Compatibility.Entry;
using AppraisalAttachment = GarraBex.Models.AppraisalAttachment;

namespace GarraBex.Views;

[QueryProperty(nameof(ProjectIdQuery), "projectId")]
[QueryProperty(nameof(ModeQuery), "mode")]
public partial class ProjectDetailPage : ContentPage, INotifyPropertyChanged
{
}
