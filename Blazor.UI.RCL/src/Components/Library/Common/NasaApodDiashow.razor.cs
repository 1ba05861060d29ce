/*
 * Shows a swipeable carousel of astronomy-picture-of-the-day entries, fetched once through
 * INasaApodApiService when the component initializes and again whenever Retry is pressed.
 * LoadApodDataAsync fills _apodEntries and sets _isLoading and _hasError, and the render picks one
 * of three views from those fields: a spinner, the carousel, or an error box. Navigation changes
 * only _selectedIndex, which is set by indicator buttons through SelectSlide or by horizontal
 * swipes through OnTouchStart/OnTouchEnd. GetTrackStyle turns that index into a CSS shift of the
 * flex track. Each entry becomes an image, an embedded player, a native video element or a poster
 * with a link, depending on its media type and URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Shared.Model.DTO.Nasa;
using Blazor.Services.Api.AImage.Interfaces;

namespace Blazor.UI.RCL.Components.Library.Common
{
    public class NasaApodDiashow : ApplicationComponentBase
    {
        #nullable disable
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Logging.ILogger<NasaApodDiashow> Logger { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private Blazor.Services.Api.AImage.Interfaces.INasaApodApiService NasaApodService { get; set; }

        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<Blazor.UI.RCL.LocalizationResources.AppRes> localizer { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "max-w-6xl mx-auto");
            // The order of the checks matters. Loading comes first, so a retry in progress shows
            // the spinner. Entries come before the error check, so the error box appears only when
            // the list is empty.
            if (_isLoading)
            {
                __builder.OpenComponent<Blazor.UI.RCL.Components.Common.LoadingSpinner>(2);
                __builder.CloseComponent();
            }
            else if (System.Linq.Enumerable.Any<ApodEntryDto>((System.Collections.Generic.IEnumerable<ApodEntryDto>)_apodEntries))
            {
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "text-center mb-4");
                __builder.OpenElement(5, "h3");
                __builder.AddAttribute(6, "class", "text-2xl font-semibold text-gray-800 dark:text-gray-200 mb-2");
                __builder.AddContent(7, "NASA ");
                __builder.AddContent(8, (string)localizer["AstronomyPOD"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "apod-carousel-shell");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "apod-carousel-viewport");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "apod-carousel-track");
                // The track holds every slide side by side. Shifting it by 100% per index moves
                // the selected slide into the viewport, which hides overflow.
                __builder.AddAttribute(15, "style", GetTrackStyle());
                // Each entry becomes one frame. The style block sizes each frame to the full
                // viewport width, so only one is visible at a time.
                foreach (var apod in _apodEntries)
                {
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "apod-slide-frame");
                    __builder.OpenElement(18, "div");
                    // CarouselHeight adds a forced height class: 40vh when Compact is set, 70vh
                    // otherwise.
                    __builder.AddAttribute(19, "class", "apod-slide-card flex flex-col rounded-lg overflow-hidden shadow-md " + CarouselHeight);
                    if (IsVideoContent(apod))
                    {
                        __builder.OpenElement(20, "div");
                        __builder.AddAttribute(21, "class", "apod-media-panel flex-1 flex items-center justify-center");
                        // Swipe handlers are attached only to media panels. Touches on the title,
                        // explanation or buttons below never change the slide.
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.TouchEventArgs>(
22, "ontouchstart", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.TouchEventArgs>((object)this, OnTouchStart));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.TouchEventArgs>(
23, "ontouchend", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.TouchEventArgs>((object)this, OnTouchEnd));
                        // Hosted players (YouTube, Vimeo) are tried before file extensions, so a
                        // URL that matches both gets the iframe. Anything that matches neither
                        // falls through to the poster-and-link panel.
                        if (CanEmbedVideo(apod.Url))
                        {
                            __builder.OpenElement(24, "iframe");
                            // GetEmbeddableVideoUrl rewrites watch, short and numeric Vimeo links
                            // into player URLs. Other URLs are used unchanged.
                            __builder.AddAttribute(25, "src", GetEmbeddableVideoUrl(apod.Url));
                            __builder.AddAttribute(26, "title", apod.Title);
                            __builder.AddAttribute(27, "class", "w-full h-full min-h-[20rem]");
                            __builder.AddAttribute(28, "frameborder", "0");
                            __builder.AddAttribute(29, "allow", "accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share");
                            __builder.AddAttribute(30, "referrerpolicy", "strict-origin-when-cross-origin");
                            __builder.AddAttribute(31, "allowfullscreen");
                            __builder.CloseElement();
                        }
                        else if (IsDirectVideoUrl(apod.Url))
                        {
                            __builder.OpenElement(32, "video");
                            __builder.AddAttribute(33, "class", "w-full h-full max-h-full");
                            __builder.AddAttribute(34, "controls");
                            __builder.AddAttribute(35, "preload", "metadata");
                            __builder.AddAttribute(36, "poster", GetVideoPosterUrl(apod));
                            __builder.OpenElement(37, "source");
                            __builder.AddAttribute(38, "src", apod.Url);
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(39, "div");
                            __builder.AddAttribute(40, "class", "relative flex h-full w-full items-center justify-center overflow-hidden rounded-lg bg-black/30");
                            // GetVideoPosterUrl is called twice here with the same entry, and both
                            // calls give the same result. It returns null when no image-like URL
                            // exists, which selects the placeholder text.
                            if (!string.IsNullOrWhiteSpace(GetVideoPosterUrl(apod)))
                            {
                                __builder.OpenElement(41, "img");
                                __builder.AddAttribute(42, "src", GetVideoPosterUrl(apod));
                                __builder.AddAttribute(43, "alt", apod.Title);
                                __builder.AddAttribute(44, "class", "h-full w-full object-contain");
                                __builder.AddAttribute(45, "loading", "lazy");
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.AddMarkupContent(46, "<div class=\"flex h-full w-full items-center justify-center text-sm text-gray-300\">\r\n                                                    Video preview unavailable\r\n                                                </div>");
                            }
                            // The link sits centred over the poster or placeholder and opens the
                            // original video URL in a new tab.
                            __builder.OpenElement(47, "a");
                            __builder.AddAttribute(48, "href", apod.Url);
                            __builder.AddAttribute(49, "target", "_blank");
                            __builder.AddAttribute(50, "rel", "noopener noreferrer");
                            __builder.AddAttribute(51, "class", "absolute inset-auto inline-flex items-center rounded-full border border-white/40 bg-black/55 px-4 py-2 text-sm font-medium text-white transition hover:border-white hover:bg-black/70");
                            __builder.AddMarkupContent(52, "\r\n                                                Open Video\r\n                                            ");
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(53, "div");
                        __builder.AddAttribute(54, "class", "apod-media-panel flex-1 flex items-center justify-center overflow-hidden");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.TouchEventArgs>(
55, "ontouchstart", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.TouchEventArgs>((object)this, OnTouchStart));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.TouchEventArgs>(
56, "ontouchend", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.TouchEventArgs>((object)this, OnTouchEnd));
                        __builder.OpenElement(57, "img");
                        __builder.AddAttribute(58, "src", apod.Url);
                        __builder.AddAttribute(59, "alt", apod.Title);
                        __builder.AddAttribute(60, "class", "w-full h-full object-contain max-h-full max-w-full");
                        __builder.AddAttribute(61, "loading", "lazy");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(62, "div");
                    __builder.AddAttribute(63, "class", "apod-slide-copy p-5 bg-white dark:bg-gray-800 mt-4 mb-4");
                    __builder.OpenElement(64, "div");
                    __builder.AddAttribute(65, "class", "mb-4");
                    __builder.OpenElement(66, "h4");
                    __builder.AddAttribute(67, "class", "text-xl font-semibold text-gray-900 dark:text-gray-200 mb-2");
                    __builder.AddContent(68, apod.Title);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(69, "\r\n                                    ");
                    __builder.OpenElement(70, "p");
                    __builder.AddAttribute(71, "class", "text-gray-500 dark:text-gray-300 text-sm mb-1");
                    // The date is formatted with the full month name, a two-digit day and a
                    // four-digit year. Month names follow the current culture.
                    __builder.AddContent(72, apod.Date.ToString("MMMM dd, yyyy"));
                    __builder.CloseElement();
                    if (!string.IsNullOrEmpty(apod.Copyright))
                    {
                        __builder.OpenElement(73, "p");
                        __builder.AddAttribute(74, "class", "text-gray-400 text-xs italic");
                        __builder.AddMarkupContent(75, "© ");
                        __builder.AddContent(76, apod.Copyright);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // _showExplanations is a single flag for the whole component. Toggling it on
                    // any slide shows or hides the explanation on every slide.
                    if (_showExplanations)
                    {
                        __builder.OpenElement(77, "div");
                        __builder.AddAttribute(78, "class", "apod-explanation mb-4 p-4 bg-gray-50 dark:bg-gray-700 rounded-md border-l-4 border-blue-400");
                        __builder.OpenElement(79, "p");
                        __builder.AddAttribute(80, "class", "text-gray-700 dark:text-gray-200 leading-relaxed");
                        __builder.AddContent(81, apod.Explanation);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(82, "div");
                    __builder.AddAttribute(83, "class", "flex gap-2 flex-wrap");
                    __builder.OpenElement(84, "button");
                    __builder.AddAttribute(85, "class", "px-3 py-1 text-sm bg-blue-100 dark:bg-gray-700 text-blue-700 dark:text-gray-200 rounded-md hover:bg-blue-200 transition-colors");
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(86, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => ToggleExplanation()));
                    __builder.AddContent(87, (string)(_showExplanations ? localizer["Hide"] : localizer["Show"]));
                    __builder.AddContent(88, " ");
                    __builder.AddContent(89, (string)localizer["Explanation"]);
                    __builder.CloseElement();
                    // An HD link takes precedence. Only entries without one, and classed as video
                    // with a URL, get the Open Video link instead.
                    if (!string.IsNullOrEmpty(apod.HdUrl))
                    {
                        __builder.OpenElement(90, "a");
                        __builder.AddAttribute(91, "href", apod.HdUrl);
                        __builder.AddAttribute(92, "target", "_blank");
                        __builder.AddAttribute(93, "class", "px-3 py-1 text-sm bg-gray-100 dark:bg-gray-700 text-gray-700 dark:text-gray-200 rounded-md hover:bg-gray-200 transition-colors");
                        __builder.AddContent(94, (string)localizer["ViewInHD"]);
                        __builder.CloseElement();
                    }
                    else if (IsVideoContent(apod) && !string.IsNullOrEmpty(apod.Url))
                    {
                        __builder.OpenElement(95, "a");
                        __builder.AddAttribute(96, "href", apod.Url);
                        __builder.AddAttribute(97, "target", "_blank");
                        __builder.AddAttribute(98, "rel", "noopener noreferrer");
                        __builder.AddAttribute(99, "class", "px-3 py-1 text-sm bg-gray-100 dark:bg-gray-700 text-gray-700 dark:text-gray-200 rounded-md hover:bg-gray-200 transition-colors");
                        __builder.AddMarkupContent(100, "\r\n                                            Open Video\r\n                                        ");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                // With zero or one entry there is nothing to choose between, so no indicators are
                // drawn.
                if (_apodEntries.Count > 1)
                {
                    __builder.OpenElement(101, "div");
                    __builder.AddAttribute(102, "class", "apod-indicators");
                    __builder.AddAttribute(103, "aria-label", "APOD slide selector");
                    for (int index = 0; index < _apodEntries.Count; index++)
                    {
                        // The lambda needs its own copy of the index. A C# for-loop variable is
                        // shared across iterations, so every button would otherwise capture the
                        // final value, equal to Count. SelectSlide would then reject that value
                        // and do nothing.
                        int slideIndex = index;
                        __builder.OpenElement(104, "button");
                        __builder.AddAttribute(105, "type", "button");
                        // Concatenating null yields an empty string, so inactive buttons get the
                        // class "apod-indicator " with a trailing space.
                        __builder.AddAttribute(106, "class", "apod-indicator " + (slideIndex == _selectedIndex ? "is-active" : null));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(107, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => SelectSlide(slideIndex)));
                        // Labels are one-based: index 0 is announced as slide 1.
                        __builder.AddAttribute(108, "aria-label", "Go to APOD slide " + (slideIndex + 1).ToString());
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else if (_hasError)
            {
                __builder.OpenElement(109, "div");
                __builder.AddAttribute(110, "class", "text-center py-16");
                __builder.OpenElement(111, "div");
                __builder.AddAttribute(112, "class", "bg-yellow-50 border border-yellow-200 rounded-lg p-6 max-w-md mx-auto");
                __builder.OpenElement(113, "p");
                __builder.AddAttribute(114, "class", "text-yellow-700 mb-4");
                __builder.AddContent(115, (string)localizer["NASAPODUnableToLoad"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(116, "\r\n                ");
                __builder.OpenElement(117, "button");
                __builder.AddAttribute(118, "class", "px-4 py-2 bg-yellow-100 text-yellow-800 rounded-md hover:bg-yellow-200 transition-colors");
                // Retry runs the same load as initialization. It shows the spinner again and
                // resets the selection.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(119, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, LoadApodDataAsync));
                __builder.AddContent(120, (string)localizer["Retry"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(121, "\r\n\r\n\r\n");
            // The rules here drive the carousel. Frames are fixed at 100% width so the translateX
            // percentages line up with slide indices. The track animates its transform.
            // touch-action on media panels lets the browser handle vertical panning and pinch
            // zoom. Text areas scroll on their own, with the explanation height capped lower on
            // narrow screens.
            __builder.AddMarkupContent(122, "<style>\r\n.apod-carousel-shell {\r\n    position: relative;\r\n    padding-bottom: 3.5rem;\r\n}\r\n\r\n.apod-carousel-viewport {\r\n    overflow: hidden;\r\n    border-radius: 1rem;\r\n}\r\n\r\n.apod-carousel-track {\r\n    display: flex;\r\n    transition: transform 0.28s ease;\r\n    will-change: transform;\r\n}\r\n\r\n.apod-slide-frame {\r\n    flex: 0 0 100%;\r\n    min-width: 100%;\r\n    padding: 0 0.25rem;\r\n    box-sizing: border-box;\r\n}\r\n\r\n.apod-slide-card {\r\n    background: transparent;\r\n    min-height: 0;\r\n}\r\n\r\n.apod-media-panel {\r\n    touch-action: pan-y pinch-zoom;\r\n}\r\n\r\n.apod-slide-copy {\r\n    overflow-y: auto;\r\n    overscroll-behavior: contain;\r\n    -webkit-overflow-scrolling: touch;\r\n}\r\n\r\n.apod-explanation {\r\n    max-height: 14rem;\r\n    overflow-y: auto;\r\n    overscroll-behavior: contain;\r\n    -webkit-overflow-scrolling: touch;\r\n}\r\n\r\n.apod-indicators {\r\n    position: absolute;\r\n    left: 50%;\r\n    bottom: 1rem;\r\n    transform: translateX(-50%);\r\n    display: flex;\r\n    gap: 0.65rem;\r\n    z-index: 2;\r\n}\r\n\r\n.apod-indicator {\r\n    width: 0.9rem;\r\n    height: 0.9rem;\r\n    border-radius: 9999px;\r\n    border: 2px solid color-mix(in srgb, var(--color-sf-primary) 70%, white);\r\n    background: rgba(255, 255, 255, 0.24);\r\n    cursor: pointer;\r\n    padding: 0;\r\n}\r\n\r\n.apod-indicator.is-active {\r\n    background: var(--color-sf-primary);\r\n}\r\n\r\n@media (max-width: 768px) {\r\n    .apod-explanation {\r\n        max-height: 10.5rem;\r\n    }\r\n}\r\n\r\n</style>");
        }

        /// <summary>
        /// Compact selects the shorter carousel height through CarouselHeight.
        /// </summary>
        [Parameter]
        public bool Compact {get; set; }

        private string CarouselHeight =>  Compact ? "!h-[40vh]" : "!h-[70vh]";

        /// <summary>
        /// _hasError marks either an exception or an empty result from the last load.
        /// </summary>
        private bool _hasError = false;
        /// <summary>
        /// _isLoading starts as true so the very first render, before the fetch completes, shows
        /// the spinner.
        /// </summary>
        private bool _isLoading = true;
        private bool _showExplanations = false;
        /// <summary>
        /// _selectedIndex stays within 0 to Count - 1 in every path that changes it. Both
        /// SelectSlide and the swipe logic check it against the list size.
        /// </summary>
        private int _selectedIndex = 0;
        private List<Shared.Model.DTO.Nasa.ApodEntryDto> _apodEntries = new();
        /// <summary>
        /// These hold the start point of the current touch. They are null when no touch is in
        /// progress or after one has been handled.
        /// </summary>
        private double? _touchStartX;
        private double? _touchStartY;

        /// <summary>
        /// Loading starts once when the component initializes. Retries go through the error box
        /// button.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadApodDataAsync();
        }

        /// <summary>
        /// Sets the spinner state and calls StateHasChanged before awaiting, so the spinner is
        /// visible during the fetch. The selection resets to the first slide because the new list
        /// may be shorter than the old one. An empty list is logged as a warning and flagged as an
        /// error. The finally block clears _isLoading and re-renders after success, an empty result
        /// and an exception alike.
        /// </summary>
        private async Task LoadApodDataAsync()
        {
            try
            {
                _isLoading = true;
                _hasError = false;
                StateHasChanged();

                _apodEntries = await NasaApodService.GetLastThreeDaysApodAsync();
                _selectedIndex = 0;
               

                if (!_apodEntries.Any())
                {
                    _hasError = true;
                    Logger.LogWarning("No APOD entries returned from API");
                }
            }
            catch (Exception ex)
            {
                _hasError = true;
                Logger.LogError(ex, "Error loading NASA APOD data");
            }
            finally
            {
                _isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Flips the explanation flag shared by all slides and re-renders.
        /// </summary>
        private void ToggleExplanation()
        {
            _showExplanations = !_showExplanations;
            StateHasChanged();
        }

        /// <summary>
        /// Worked example: with _selectedIndex 2 this returns "transform: translateX(-200%);",
        /// which brings the third frame into view. Index 0 gives -0%, which is no shift.
        /// </summary>
        private string GetTrackStyle()
        {
            return $"transform: translateX(-{_selectedIndex * 100}%);";
        }

        /// <summary>
        /// Out-of-range indices are ignored and leave the current slide in place. An empty list
        /// therefore rejects every index.
        /// </summary>
        private void SelectSlide(int index)
        {
            if (index < 0 || index >= _apodEntries.Count)
            {
                return;
            }
            _selectedIndex = index;
        }

        /// <summary>
        /// Records where the first finger went down. A touchstart event with no touch points leaves
        /// any earlier start values in place.
        /// </summary>
        private void OnTouchStart(TouchEventArgs args)
        {
            var touch = args.Touches.FirstOrDefault();
            if (touch is null)
            {
                return;
            }

            _touchStartX = touch.ClientX;
            _touchStartY = touch.ClientY;
        }

        /// <summary>
        /// Compares the lifted finger's position with the recorded start point. ChangedTouches is
        /// read first because on touchend it holds the finger that left the screen. The swipe must
        /// move at least 48 pixels horizontally, and more horizontally than vertically. Example: a
        /// start at (100, 200) and end at (30, 220) gives deltaX -70 and deltaY 20, so the carousel
        /// moves to the next slide. Movement to the right goes back. There is no wrap-around at
        /// either end. The start point is cleared in every path after a start has been recorded.
        /// </summary>
        private void OnTouchEnd(TouchEventArgs args)
        {
            if (_touchStartX is null || _touchStartY is null)
            {
                return;
            }

            // On touchend the Touches list normally no longer contains the lifted finger, so it is
            // only a fallback.
            var touch = args.ChangedTouches.FirstOrDefault() ?? args.Touches.FirstOrDefault();
            if (touch is null)
            {
                ResetTouchState();
                return;
            }

            var deltaX = touch.ClientX - _touchStartX.Value;
            var deltaY = touch.ClientY - _touchStartY.Value;

            // The horizontal-dominance test keeps mostly vertical drags, such as scrolling the
            // page, from counting as swipes.
            if (Math.Abs(deltaX) >= 48 && Math.Abs(deltaX) > Math.Abs(deltaY))
            {
                if (deltaX < 0)
                {
                    if (_selectedIndex < _apodEntries.Count - 1)
                    {
                        _selectedIndex++;
                    }
                }
                else if (_selectedIndex > 0)
                {
                    _selectedIndex--;
                }
            }

            ResetTouchState();
        }

        /// <summary>
        /// Clearing both coordinates makes a later touchend without a matching touchstart return
        /// early.
        /// </summary>
        private void ResetTouchState()
        {
            _touchStartX = null;
            _touchStartY = null;
        }

        /// <summary>
        /// Any non-empty media type other than "video", such as an image type, is never treated as
        /// video, even if the URL looks like one. URL sniffing applies only when the media type is
        /// null or empty.
        /// </summary>
        private bool IsVideoContent(Shared.Model.DTO.Nasa.ApodEntryDto apod)
        {
            // Check if media_type is explicitly "video"
            if (string.Equals(apod.MediaType, "video", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            
            // Fallback: check URL for video patterns
            return string.IsNullOrEmpty(apod.MediaType) && !string.IsNullOrEmpty(apod.Url) && IsVideoUrl(apod.Url);
        }

        /// <summary>
        /// Host names match anywhere in the URL. File extensions match only at the very end, so
        /// "clip.mp4?x=1" is not recognised as video. ToLower uses the current culture here, unlike
        /// the invariant lowering in the two helpers below.
        /// </summary>
        private bool IsVideoUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            var lowerUrl = url.ToLower();
            return lowerUrl.Contains("youtube.com") || 
                   lowerUrl.Contains("youtu.be") || 
                   lowerUrl.Contains("vimeo.com") ||
                   lowerUrl.EndsWith(".mp4") ||
                   lowerUrl.EndsWith(".webm") ||
                   lowerUrl.EndsWith(".ogg");
        }

        /// <summary>
        /// Uses the same host checks as IsVideoUrl, so any URL accepted here also counts as video
        /// for IsVideoContent.
        /// </summary>
        private bool CanEmbedVideo(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            var lowerUrl = url.ToLowerInvariant();
            return lowerUrl.Contains("youtube.com") ||
                   lowerUrl.Contains("youtu.be") ||
                   lowerUrl.Contains("vimeo.com");
        }

        /// <summary>
        /// Covers the extension half of IsVideoUrl. These URLs can be played directly by a video
        /// element with a source child.
        /// </summary>
        private bool IsDirectVideoUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            var lowerUrl = url.ToLowerInvariant();
            return lowerUrl.EndsWith(".mp4") ||
                   lowerUrl.EndsWith(".webm") ||
                   lowerUrl.EndsWith(".ogg");
        }

        /// <summary>
        /// Chooses a poster image in order of preference: the thumbnail, then the HD URL, then the
        /// main URL. The HD and main URLs are skipped when they look like video links, since a
        /// video link cannot serve as an image. Returns null when none qualify, and callers use
        /// that to show a placeholder.
        /// </summary>
        private string? GetVideoPosterUrl(ApodEntryDto apod)
        {
            if (!string.IsNullOrWhiteSpace(apod.ThumbnailUrl))
            {
                return apod.ThumbnailUrl;
            }

            if (!string.IsNullOrWhiteSpace(apod.HdUrl) && !IsVideoUrl(apod.HdUrl))
            {
                return apod.HdUrl;
            }

            if (!string.IsNullOrWhiteSpace(apod.Url) && !IsVideoUrl(apod.Url))
            {
                return apod.Url;
            }

            return null;
        }

        /// <summary>
        /// Lowercasing is used only for the host checks. Each regex runs on the original string, so
        /// the extracted id keeps its case. A URL already in YouTube's embed form matches none of
        /// the three patterns and is returned unchanged, as are null and empty input.
        /// </summary>
        private string GetEmbeddableVideoUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;

            var lowerUrl = url.ToLower();

            // Convert YouTube watch URLs to embed URLs
            if (lowerUrl.Contains("youtube.com/watch"))
            {
                // The id is everything after "v=" up to the next "&". For a watch URL carrying
                // "v=abc123&t=5", the id is "abc123" and the extra parameter is dropped.
                var videoIdMatch = System.Text.RegularExpressions.Regex.Match(url, @"[?&]v=([^&]+)");
                if (videoIdMatch.Success)
                {
                    var videoId = videoIdMatch.Groups[1].Value;
                    return $"https://www.youtube.com/embed/{videoId}";
                }
            }
            else if (lowerUrl.Contains("youtu.be/"))
            {
                // The id runs from after the short-link host up to the first "?" or "&", so a
                // trailing start-time query is dropped.
                var videoIdMatch = System.Text.RegularExpressions.Regex.Match(url, @"youtu\.be/([^?&]+)");
                if (videoIdMatch.Success)
                {
                    var videoId = videoIdMatch.Groups[1].Value;
                    return $"https://www.youtube.com/embed/{videoId}";
                }
            }

            // Convert Vimeo URLs to embed URLs
            else if (lowerUrl.Contains("vimeo.com/"))
            {
                // Digits must follow the host directly. A Vimeo URL with a path such as a channel
                // name before the number fails to match and is returned as-is.
                var videoIdMatch = System.Text.RegularExpressions.Regex.Match(url, @"vimeo\.com/(\d+)");
                if (videoIdMatch.Success)
                {
                    var videoId = videoIdMatch.Groups[1].Value;
                    return $"https://player.vimeo.com/video/{videoId}";
                }
            }

            // Anything else is returned as-is
            return url;
        }

        #pragma warning restore 1998
    }
}
