using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Text.Json;
using Blazor.Model;
using Blazor.Services;
using Blazor.UI.RCL.Services;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Syncfusion.Blazor.Charts;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.Blazor.Cards;

namespace Blazor.UI.RCL.Components.AImage
{
    public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
    {
    }
}
