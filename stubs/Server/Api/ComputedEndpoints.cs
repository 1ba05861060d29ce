// Stand-in for the backend web API's computed routes: the astronomy routes answer through the
// project's own AASharpAstronomyService (009) with 008's request and response types, and the DSO
// detail, the online DSO search, the image import's batch and captured frames, the target-list add
// routes and the lists' item counts, the scheduled targets' goals (filled from their exposure
// templates), their progress from the frames and a target's frame summary and micro thumbnails
// are computed from the kept documents, and so are the filter moon profiles (each filter of the
// kept equipment with the profile kept for it), the community target search, a community
// target's detail (the signed-in user's flags, its upvotes, follow settings, comments and image
// links kept in it), the AstroBin searches from the kept image documents and the cloud storage
// routes (calibration masters kept as files, the frames' calibration matches, usage, storage per
// target and exports), the captures dialog's actions on a kept frame (manual accept or reject,
// assignment to a target's goal, sent metrics, local calibration and its variants, thumbnail) and
// a regrade graded with 009's image grading against the kept criteria set (with the targets its
// recount completes or reactivates), notifications' read state and unread count, exposure
// templates' observatory and equipment names, the default observatory, observation notes by
// object and their created and updated times, images by file and by scheduled target, the global
// layout defaults by page and device, the scheduled targets' and bookmarks' plain sky preview,
// AstroBin images, panel goals and the by-observatory, by-equipment and for-scheduling lists, the
// imaging client's target queue, scheduler mode and manual current filter (in its kept status),
// the commands sent to it with their history, cancellation and its status, the temporary skips
// and its night reports (from the kept frames and sessions of its night, with a plain stand-in
// PDF), and community partner search, follows, trust by user, groups (circles) with their
// members, roles and chats, join codes and the Telescopius import.
using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.AstroBin;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Scheduler;
using Shared.Model.DTO.Users;
using Shared.Model.Enums;
using Shared.Model.Offline;
using Blazor.Services.Api;
using Blazor.Services.Core.AImage;
using Blazor.Services.Core.FITS;
using Shared.Services.Astronomy;
using Shared.Services.ImageGrading;
using Shared.Services.Helper;

namespace StubServer.Api;

public static class ComputedEndpoints
{
    /// <summary>The deep-sky catalogue: the offline download's route, which the seed also names as api/deepskyobjects.</summary>
    private const string Catalogue = "api/admin/dso-static/dso-data.json";

    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>Web, with enums also by name, as the app writes them (equipment filters, posted assignments).</summary>
    private static readonly JsonSerializerOptions WebEnumNames = new(Web) { Converters = { new JsonStringEnumConverter() } };

    /// <summary>The route whose document keeps the filter moon profiles: FilterProfile pairs.</summary>
    private const string FilterProfiles = "api/moonavoidanceprofiles/filter-assignments-v2";

    /// <summary>A kept filter moon profile: the filter's name and its profile's id.</summary>
    private sealed record FilterProfile(string FilterName, Guid ProfileId);

    /// <summary>What a kept scheduled target's mosaic panels are built from (RA in hours).</summary>
    private sealed record MosaicTarget(Guid Id, Guid EquipmentId, double? RightAscension, double? Declination, bool IsMosaic, int MosaicPanelsX,
        int MosaicPanelsY, double MosaicOverlapPercent, double? PA, bool MosaicUseRotator, List<ImagingGoalDto>? ImagingGoals);

    /// <summary>The body of POST api/astronomy/astronomical-data-with-moon-avoidance.</summary>
    private sealed record NightRequest(ObservatoryDto Observatory, DateTime SelectedDate);

    /// <summary>The body of POST api/targetlistitem/from-dso and .../from-coordinates (RA in degrees).</summary>
    private sealed record ListItemRequest(Guid? DsoId, string? Name, double RightAscension, double Declination,
        List<Guid> TargetListIds, int Priority, string? Notes, string? Description);

    public static void MapComputed(this WebApplication app, DocumentStore store, ApiRules rules)
    {
        var astronomy = new AASharpAstronomyService(app.Services.GetRequiredService<ILogger<AASharpAstronomyService>>());

        app.MapPost("/api/astronomy/batch-chart-data", (BatchChartDataRequestDto request) => astronomy.GetBatchChartDataAsync(request));
        app.MapPost("/api/astronomy/opposition/next", (NextOppositionRequestDto request) =>
            astronomy.CalculateNextOppositionDateAsync(request.RightAscension, request.Declination, request.FromDate));
        app.MapPost("/api/astronomy/moon/position", (MoonPositionRequestDto request) =>
            astronomy.GetMoonPositionAsync(request.Latitude, request.Longitude, request.Height, request.DateTime));
        app.MapPost("/api/astronomy/astronomical-data-with-moon-avoidance", async (NightRequest request) => new AstronomicalDataWithMoonAvoidanceDto
        {
            AstronomicalData = await astronomy.GetAstronomicalDataAsync(request.Observatory, request.SelectedDate),
            FilterAssignments = FilterAssignments(store).Where(a => a.MoonAvoidanceProfile is not null).ToList(),
            AvailableProfiles = Read<List<MoonAvoidanceProfileDto>>(store, "api/moonavoidanceprofiles") ?? []
        });

        // Filter moon profiles: the v2 routes answer every filter of the kept equipment with its
        // kept profile and keep the posted profile ids (an empty id drops the filter's); the v1
        // route answers the filters that have a profile.
        app.MapGet("/api/moonavoidanceprofiles/filter-assignments-v2", () => FilterAssignments(store));
        app.MapPost("/api/moonavoidanceprofiles/filter-assignments-v2", async (HttpRequest request) =>
        {
            var posted = (await request.ReadFromJsonAsync<List<UserFilterMoonAvoidanceAssignmentDto>>(WebEnumNames) ?? [])
                .Select(a => new FilterProfile(a.FilterName ?? a.StandardFilter?.ToString() ?? string.Empty, a.MoonAvoidanceProfileId)).ToList();
            var kept = (Read<List<FilterProfile>>(store, FilterProfiles) ?? [])
                .Where(k => !posted.Any(p => string.Equals(p.FilterName, k.FilterName, StringComparison.OrdinalIgnoreCase)))
                .Concat(posted.Where(p => p.ProfileId != Guid.Empty)).ToList();
            Keep(store, FilterProfiles, kept);
            return FilterAssignments(store);
        });
        app.MapGet("/api/moonavoidanceprofiles/filter-assignments", () => FilterAssignments(store)
            .Where(a => a.MoonAvoidanceProfile is not null)
            .Select(a => new UserFilterMoonAvoidanceProfileDto { StandardFilter = a.StandardFilter, MoonAvoidanceProfile = a.MoonAvoidanceProfile }));

        // The detail of a kept catalogue object, with its chart for the posted night and its next opposition.
        app.MapPost("/api/deepskyobjects/detail/{id:guid}", async (Guid id, BatchChartDataRequestDto request) =>
        {
            if (store.Get($"api/deepskyobjects/{id}") is not { } item)
            {
                return Results.NotFound();
            }

            var dso = ToDto(item);
            (request.Id, request.RightAscension, request.Declination) = (id, dso.RightAscension, dso.Declination);
            return Results.Json(new DeepSkyObjectDetailDto
            {
                DSO = dso,
                ChartData = await astronomy.GetBatchChartDataAsync(request),
                NextOppositionDate = await astronomy.CalculateNextOppositionDateAsync(dso.RightAscension, dso.Declination, request.StartTime)
            });
        });

        // The online search: the offline search's filters on the kept catalogue, one page of it,
        // with the charts of that page when asked for.
        app.MapPost("/api/DeepSkyObjectSearch/search", async (DeepSkyObjectSearchFilterDto filter) =>
        {
            var items = (store.Get(Catalogue) as JsonArray ?? []).OfType<JsonObject>().ToList();
            var matches = items.Where(i => Matches(i.Deserialize<OfflineDeepSkyObject>(Web)!, filter)).Select(ToDto).ToList();
            var page = Math.Max(1, filter.Page);
            var pageSize = Math.Clamp(filter.PageSize, 1, 200000);
            var results = new List<DeepSkyObjectSearchResultDto>();
            foreach (var dso in matches.Skip(pageSize * (page - 1)).Take(pageSize))
            {
                results.Add(new DeepSkyObjectSearchResultDto
                {
                    Object = dso,
                    MatchingName = dso.Identifier,
                    MatchPriority = dso.Popularity ?? 0,
                    OppositionDate = await astronomy.CalculateNextOppositionDateAsync(dso.RightAscension, dso.Declination, filter.ChartDataRequest?.StartTime ?? DateTime.Today)
                });
            }

            var chart = filter.ChartDataRequest;
            return new DeepSkyObjectSearchResponseDto
            {
                Results = results,
                TotalCount = matches.Count,
                Page = page,
                PageSize = pageSize,
                TotalPages = (int)Math.Ceiling(matches.Count / (double)pageSize),
                SearchId = filter.SearchId,
                ChartData = filter.IncludeChartData && chart?.Observatory is not null
                    ? await astronomy.GetBatchChartDataForMultipleDsosAsync(results.Select(r => r.Object.Id).ToList(),
                        results.Select(r => r.Object.RightAscension).ToList(), results.Select(r => r.Object.Declination).ToList(),
                        chart.Observatory, chart.StartTime, chart.EndTime, chart.TimeStep)
                    : []
            };
        });

        // The import's batch: each image joins the image collection, which the library and target images read.
        app.MapPost("/api/astroimage/batch", (AstroImageBatchCreateRequestDto request) =>
        {
            foreach (var image in request.Images)
            {
                store.Post("api/astroimage", JsonSerializer.SerializeToNode(image, Web)!);
            }

            return new AstroImageBatchCreateResultDto { CreatedImages = request.Images };
        });

        // Captured images: the bulk upsert keeps (or replaces) each image in the collection the
        // library reads; a scheduled target's routes read that target's images, paged.
        const string captured = "api/scheduler/captured-images";
        app.MapPost("/api/scheduler/captured-images/bulk-upsert", (CapturedImageBulkUpsertRequestDto request) =>
        {
            foreach (var image in request.Images)
            {
                image.Id = image.Id == Guid.Empty ? Guid.NewGuid() : image.Id;
                Keep(store, $"{captured}/{image.Id}", image);
            }

            foreach (var targetId in request.RecalculateGoalProgress ? request.Images.Select(i => i.ScheduledTargetId).OfType<Guid>().Distinct() : [])
            {
                RecalculateGoalProgress(targetId);
            }

            return new CapturedImageBulkUpsertResultDto { SavedImages = request.Images };
        });
        List<CapturedImageDto> TargetFrames(Guid targetId) =>
            (Read<List<CapturedImageDto>>(store, captured) ?? []).Where(i => i.ScheduledTargetId == targetId).ToList();
        Func<Guid, int?, int?, List<CapturedImageDto>> targetImages = (targetId, skip, take) =>
            TargetFrames(targetId).Skip(skip ?? 0).Take(take ?? int.MaxValue).ToList();
        app.MapGet("/api/scheduler/captured-images/target/{targetId:guid}", targetImages);
        app.MapGet("/api/scheduler/captured-images/target/{targetId:guid}/all", targetImages);

        // Scheduled targets: a kept (posted or updated) target's goals and its panels' goals are
        // filled as the backend keeps them; a target's goal progress is counted from its accepted
        // frames, after a bulk upsert that asks for it too; a target's frames are summed, and their
        // micro thumbnails answered by frame id.
        const string targets = "api/scheduler/targets";
        app.MapPost("/api/scheduler/targets", (JsonObject target) =>
        {
            // A new target is taken at least once, as 004's card and tree count a repeat count of 0.
            target["repeatCount"] = Math.Max(1, Read<int?>(target, "repeatCount") ?? 1);
            target["pa"] ??= target["positionAngle"]?.DeepClone();
            // Its preview image is shown, as on a new bookmark.
            target["showImage"] ??= true;
            return Results.Json(store.Post(targets, FillGoals(store, Preview(target))), statusCode: StatusCodes.Status201Created);
        });
        app.MapPut("/api/scheduler/targets/{id:guid}", (Guid id, JsonObject target) =>
            Results.Json(Panelled((JsonObject)ApiEndpoints.Update(store, $"{targets}/{id}", FillGoals(store, target)), regenerate: false)));

        // A kept mosaic target gets its panels built when their count differs from X × Y (always on
        // regenerate-panels): the centres from 009's mosaic calculation over the kept equipment's
        // field, each panel with copies of the target's goals.
        JsonNode Panelled(JsonObject target, bool regenerate)
        {
            var mosaic = target.Deserialize<MosaicTarget>(WebEnumNames)!;
            if (!mosaic.IsMosaic || (!regenerate && (target["panels"] as JsonArray)?.Count == mosaic.MosaicPanelsX * mosaic.MosaicPanelsY))
            {
                return target;
            }

            var equipment = store.Get($"api/equipments/{mosaic.EquipmentId}")?.Deserialize<EquipmentDto>(WebEnumNames) ?? new EquipmentDto();
            var frames = TargetFrames(mosaic.Id);
            var panels = new MosaicCalculationService().CalculateMosaicPanelsFromEquipment((mosaic.RightAscension ?? 0) * 15, mosaic.Declination ?? 0, equipment,
                    mosaic.MosaicPanelsX, mosaic.MosaicPanelsY, mosaic.MosaicOverlapPercent, mosaic.PA ?? 0, mosaic.MosaicUseRotator)
                .Select(p => (Number: p.Index + 1, Id: Guid.NewGuid(), p.RA, p.Dec)).Select(p => new ScheduledTargetPanelDto
                {
                    Id = p.Id,
                    PanelNumber = p.Number,
                    PanelName = $"Panel {p.Number}",
                    RaHours = p.RA / 15,
                    DecDegrees = p.Dec,
                    IsEnabled = true,
                    ShootingOrder = p.Number,
                    CapturedImageCount = frames.Count(f => f.PanelNumber == p.Number),
                    ImagingGoals = (mosaic.ImagingGoals ?? []).Select(g => new PanelImagingGoalDto
                    {
                        Id = Guid.NewGuid(),
                        ScheduledTargetPanelId = p.Id,
                        ExposureTemplateId = g.ExposureTemplateId,
                        ExposureTimeSeconds = g.ExposureTimeSeconds,
                        Filter = g.Filter,
                        FilterName = g.FilterName,
                        FilterPriority = g.FilterPriority,
                        GoalExposureCount = g.GoalExposureCount,
                        GoalTimeMinutes = g.GoalTimeMinutes,
                        GoalTimeHours = g.GoalTimeHours,
                        IsEnabled = g.IsEnabled
                    }).ToList()
                }).ToList();
            (target["panels"], target["hasPanels"]) = (JsonSerializer.SerializeToNode(panels, Web), panels.Count > 0);
            return store.Put($"{targets}/{mosaic.Id}", FillGoals(store, target), merge: false);
        }

        app.MapPost("/api/scheduler/targets/{id:guid}/regenerate-panels", (Guid id) =>
            store.Get($"{targets}/{id}") is JsonObject target ? Results.Json(Panelled(target, regenerate: true)) : Results.NotFound());

        // The app's panel edits change the kept panel in its target: its custom goals (its base
        // goals kept), its base goals' counts, its enabled flag and shooting order.
        static IEnumerable<JsonObject> PanelsOf(JsonNode target) => (target["panels"] as JsonArray ?? []).OfType<JsonObject>();
        IResult EditPanels(JsonObject? target, Action<Guid, JsonObject> edit)
        {
            if (target is null)
            {
                return Results.NotFound();
            }

            foreach (var panel in PanelsOf(target))
            {
                edit(Read<Guid>(panel, "id"), panel);
            }

            return Results.Json(store.Put($"{targets}/{Read<Guid>(target, "id")}", FillGoals(store, target), merge: false));
        }

        JsonObject? PanelTarget(Guid panelId) =>
            (store.Get(targets) as JsonArray ?? []).OfType<JsonObject>().FirstOrDefault(t => PanelsOf(t).Any(p => Read<Guid>(p, "id") == panelId));
        static void SetProperties(JsonObject panel, UpdatePanelPropertiesDto properties) =>
            (panel["isEnabled"], panel["shootingOrder"]) = (properties.IsEnabled, properties.ShootingOrder);
        static void SetCustomGoals(Guid panelId, JsonObject panel, List<PanelImagingGoalDto> goals)
        {
            goals.ForEach(g => (g.IsCustomGoal, g.ScheduledTargetPanelId) = (true, panelId));
            panel["imagingGoals"] = new JsonArray((panel["imagingGoals"] as JsonArray ?? []).OfType<JsonObject>()
                .Where(g => Read<bool?>(g, "isCustomGoal") != true).Select(g => g.DeepClone())
                .Concat(goals.Select(g => JsonSerializer.SerializeToNode(g, Web))).ToArray());
        }
        static void SetBaseGoals(JsonObject panel, List<PanelImagingGoalDto> goals)
        {
            foreach (var goal in goals)
            {
                if ((panel["imagingGoals"] as JsonArray ?? []).OfType<JsonObject>().FirstOrDefault(g => Read<Guid>(g, "id") == goal.Id) is { } kept)
                {
                    (kept["goalExposureCount"], kept["completedExposures"], kept["isEnabled"]) = (goal.GoalExposureCount, goal.CompletedExposures, goal.IsEnabled);
                }
            }
        }

        app.MapPut("/api/scheduler/targets/panels/{panelId:guid}/custom-goals", (Guid panelId, List<PanelImagingGoalDto> goals) =>
            EditPanels(PanelTarget(panelId), (id, panel) => { if (id == panelId) SetCustomGoals(id, panel, goals); }));
        app.MapPut("/api/scheduler/targets/panels/{panelId:guid}/properties", (Guid panelId, UpdatePanelPropertiesDto properties) =>
            EditPanels(PanelTarget(panelId), (id, panel) => { if (id == panelId) SetProperties(panel, properties); }));
        app.MapPut("/api/scheduler/targets/{targetId:guid}/panels/bulk-update", (Guid targetId, BulkPanelUpdateDto update) =>
            EditPanels(store.Get($"{targets}/{targetId}") as JsonObject, (id, panel) =>
            {
                if (update.PanelProperties.TryGetValue(id, out var properties))
                {
                    SetProperties(panel, properties);
                }

                if (update.CustomGoals.TryGetValue(id, out var goals))
                {
                    SetCustomGoals(id, panel, goals);
                }

                SetBaseGoals(panel, update.BaseGoalCompletion.GetValueOrDefault(id) ?? []);
            }));

        JsonNode? RecalculateGoalProgress(Guid targetId)
        {
            if (store.Get($"{targets}/{targetId}") is not { } target)
            {
                return null;
            }

            var frames = TargetFrames(targetId).Where(f => f.IsAccepted).ToList();
            var repeat = Math.Max(1, Read<int?>(target, "repeatCount") ?? 1);
            var (completed, required) = (0, 0);
            foreach (var (node, panel) in Goals(target))
            {
                var goal = node.Deserialize<ImagingGoalDto>(Web)!;
                var taken = frames.Where(f => (panel is null || f.PanelNumber == panel) && CountsFor(f, goal)).ToList();
                var goalCount = goal.GoalExposureCount * repeat;
                var minutes = taken.Sum(f => f.ExposureTimeSeconds) / 60d;
                node["completedExposures"] = taken.Count;
                node["completedTimeMinutes"] = minutes;
                node["completedTimeHours"] = minutes / 60d;
                node["remainingTimeMinutes"] = Math.Max(0, goalCount - taken.Count) * goal.ExposureTimeSeconds / 60d;
                node["completionPercentage"] = goalCount > 0 ? Math.Min(100d, Math.Round(100d * taken.Count / goalCount, 1)) : 0d;
                node["isCompleted"] = goalCount > 0 && taken.Count >= goalCount;
                if (panel is null && goal.IsEnabled)
                {
                    (completed, required) = (completed + Math.Min(taken.Count, goalCount), required + goalCount);
                }
            }

            target["completionPercentage"] = required > 0 ? Math.Round(100d * completed / required, 1) : 0d;
            return store.Put($"{targets}/{targetId}", target, merge: false);
        }

        app.MapPost("/api/scheduler/captured-images/recalculate-goal-progress", (Guid targetId) =>
            RecalculateGoalProgress(targetId) is { } target ? Results.Json(target) : Results.NotFound());
        CapturedImageSummaryDto Summary(Guid targetId)
        {
            var frames = TargetFrames(targetId);
            var accepted = frames.Where(f => f.IsAccepted).ToList();
            return new CapturedImageSummaryDto
            {
                TotalImages = frames.Count,
                AcceptedImages = accepted.Count,
                RejectedImages = frames.Count - accepted.Count,
                TotalIntegrationMinutes = accepted.Sum(f => f.ExposureTimeSeconds) / 60d,
                AverageFwhm = accepted.Select(Fwhm).Average(),
                BestFwhm = accepted.Select(Fwhm).Min(),
                AverageHfd = accepted.Select(f => f.HfdPixels).Average() ?? 0,
                AverageSnr = accepted.Select(f => f.Snr).Average(),
                AverageStarCount = accepted.Select(f => f.StarCount).Average() is { } stars ? (int)Math.Round(stars) : null,
                AverageEccentricity = accepted.Select(f => f.Eccentricity).Average() ?? 0,
                AverageGuidingRmsArcsec = accepted.Select(f => f.GuidingRmsArcsec).Average() ?? 0,
                FirstCaptureDate = frames.Select(f => (DateTime?)f.CapturedAt).Min(),
                LastCaptureDate = frames.Select(f => (DateTime?)f.CapturedAt).Max(),
                FilterStats = frames.GroupBy(FilterOf, StringComparer.OrdinalIgnoreCase).Select(g => new CapturedImageFilterStatsDto
                {
                    Filter = g.Key,
                    ImageCount = g.Count(),
                    AcceptedCount = g.Count(f => f.IsAccepted),
                    IntegrationMinutes = g.Where(f => f.IsAccepted).Sum(f => f.ExposureTimeSeconds) / 60d,
                    AverageFwhm = g.Where(f => f.IsAccepted).Select(Fwhm).Average()
                }).ToList()
            };
        }
        app.MapGet("/api/scheduler/captured-images/target/{targetId:guid}/summary", Summary);
        app.MapGet("/api/scheduler/captured-images/target/{targetId:guid}/micro-thumbnails", (Guid targetId) =>
            TargetFrames(targetId).Where(f => !string.IsNullOrEmpty(f.MicroThumbnailBase64))
                .ToDictionary(f => f.Id, f => f.MicroThumbnailBase64!));

        // A kept frame changed by a route: the change's answer, else the changed frame.
        IResult ChangeFrame(Guid id, Func<CapturedImageDto, object?> change)
        {
            if (Read<CapturedImageDto>(store, $"{captured}/{id}") is not { } frame)
            {
                return Results.NotFound();
            }

            var answer = change(frame);
            Keep(store, $"{captured}/{id}", frame);
            return Results.Json(answer ?? frame);
        }

        // A frame's thumbnails (the import's and the grid's backfill) are kept on the frame, which it answers.
        app.MapPut("/api/scheduler/captured-images/{id:guid}/thumbnails", (Guid id, CapturedImageThumbnailUpdateDto request) => ChangeFrame(id, frame =>
        {
            (frame.ThumbnailBase64, frame.MicroThumbnailBase64) = (request.ThumbnailBase64, request.MicroThumbnailBase64);
            return null;
        }));

        // A scheduled target's kept sessions, and the kept imaging goal sets of an equipment (and those of none).
        app.MapGet("/api/scheduler/sessions/target/{targetId:guid}", (Guid targetId) =>
            (Read<List<ScheduledSessionDto>>(store, "api/scheduler/sessions") ?? []).Where(s => s.ScheduledTargetId == targetId));
        app.MapGet("/api/ImagingGoalTemplate/by-equipment/{equipmentId:guid}", (Guid equipmentId) =>
            (Read<List<ImagingGoalTemplateDto>>(store, "api/ImagingGoalTemplate") ?? []).Where(t => t.EquipmentId is null || t.EquipmentId == equipmentId));

        // The home page's clients (the kept ones, as the lite route has them) and its recent
        // captures: the kept frames of scheduled targets, newest first.
        app.MapGet("/api/client/commands/clients-status", () => Results.Json(store.Get("api/client/commands/clients-status-lite") ?? new JsonArray()));
        app.MapGet("/api/scheduler/captured-images/recent-goal-assigned", (int? count, bool? includeThumbnails) =>
            (Read<List<CapturedImageDto>>(store, captured) ?? []).Where(f => f.ScheduledTargetId is { } id && id != Guid.Empty)
                .OrderByDescending(f => f.CapturedAt).Take(count ?? 12).Select(f =>
                {
                    if (includeThumbnails == false)
                    {
                        (f.ThumbnailBase64, f.MicroThumbnailBase64) = (null, null);
                    }

                    return f;
                }));

        // Direct messages: a new chat (or the kept chat with that user, unless a new one is asked
        // for) takes the first message and a reply joins its chat, kept in the chats the hub names.
        const string chats = "api/communitytarget/messages/threads";
        Func<HttpContext, CommunityDirectMessageThreadDto, string, CommunityDirectMessageDto> addMessage = (context, chat, body) =>
        {
            var message = new CommunityDirectMessageDto
            {
                Id = Guid.NewGuid(),
                ThreadId = chat.Id,
                SenderUserId = SignedInUserId(context),
                SenderUserName = (string?)store.Get("api/users/profile")?["userName"],
                Body = body,
                IsSentByCurrentUser = true,
                CreatedAt = DateTime.UtcNow
            };
            chat.Messages.Add(message);
            (chat.LastMessageAt, chat.LastMessagePreview) = (message.CreatedAt, message.Body);
            Keep(store, $"{chats}/{chat.Id}", chat);
            return message;
        };
        app.MapPost("/api/communitytarget/messages/threads", (HttpContext context, CommunityDirectMessageThreadCreateDto request) =>
        {
            if (store.Get($"api/communitytarget/users/{request.RecipientUserName}") is not { } user || Read<Guid?>(user, "userId") is not { } userId)
            {
                return Results.NotFound();
            }

            var chat = (request.ForceNewThread ? null : Read<List<CommunityDirectMessageThreadDto>>(store, chats)?.FirstOrDefault(c => c.OtherUserId == userId))
                       ?? new CommunityDirectMessageThreadDto
                       {
                           Id = Guid.NewGuid(),
                           OtherUserId = userId,
                           OtherUserName = (string?)user["userName"],
                           OtherUserDisplayName = (string?)user["publicLabel"],
                           CommunityTargetId = request.CommunityTargetId,
                           CollaborationProjectId = request.CollaborationProjectId,
                           CreatedAt = DateTime.UtcNow
                       };
            addMessage(context, chat, request.MessageBody);
            return Results.Json(chat);
        });
        app.MapPost("/api/communitytarget/messages/threads/{threadId:guid}/messages", (HttpContext context, Guid threadId, CommunityDirectMessageSendDto request) =>
            Read<CommunityDirectMessageThreadDto>(store, $"{chats}/{threadId}") is { } chat
                ? Results.Json(addMessage(context, chat, request.Body))
                : Results.NotFound());

        // Community target detail: the kept detail-core document answers with the signed-in user's
        // flags (owner, own comments and links, who may reply or report); upvotes, follow settings,
        // comments (replies, reports, deletion), image links, published cloud previews and the owner's
        // settings are kept in it.
        const string community = "api/communitytarget";
        Func<Func<CommunityTargetDetailDto, bool>, Func<CommunityTargetDetailDto, object?>, IResult> changeDetail = (match, change) =>
        {
            foreach (var route in store.Routes().Where(r => r.StartsWith($"{community}/public/") && r.EndsWith("/detail-core")))
            {
                if (Read<CommunityTargetDetailDto>(store, route) is { } detail && match(detail) && change(detail) is { } answer)
                {
                    var target = detail.Target;
                    (target.CommentCount, target.AstroBinLinkCount) = (detail.Comments.Count(c => c.Status == CommunityTargetCommentStatus.Active), detail.AstroBinLinks.Count);
                    Keep(store, route, detail);
                    if (store.Get($"{community}/public/{target.Id}") is not null)
                    {
                        store.Put($"{community}/public/{target.Id}", new JsonObject { ["upvoteCount"] = target.UpvoteCount, ["commentCount"] = target.CommentCount,
                            ["astroBinLinkCount"] = target.AstroBinLinkCount, ["isUpvotedByCurrentUser"] = target.IsUpvotedByCurrentUser, ["isFollowedByCurrentUser"] = target.IsFollowedByCurrentUser }, merge: true);
                    }

                    return Results.Json(answer);
                }
            }

            return Results.NotFound();
        };
        Func<HttpContext, string?, string?, CommunityTargetAstroBinLinkDto, CommunityTargetAstroBinLinkDto> fillLink = (context, url, imageUrl, link) =>
        {
            (link.AstroBinUrl, link.ImageUrl, link.ThumbnailUrl, link.FullscreenImageUrl, link.IsPreviewable) = (url ?? string.Empty, imageUrl, imageUrl, imageUrl, imageUrl is not null);
            link.AstroBinImageId = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Host.Contains("astrobin.com") ? uri.AbsolutePath.Trim('/').Split('/')[0] : null;
            (link.AddedByUserId, link.AddedByUserName, link.AddedByDisplayName) = Viewer(context);
            return link;
        };
        app.MapGet("/api/communitytarget/public/{id:guid}/detail-core", (HttpContext context, Guid id) =>
        {
            if (Read<CommunityTargetDetailDto>(store, $"{community}/public/{id}/detail-core") is not { } detail)
            {
                return Results.NotFound();
            }

            var user = SignedInUserId(context);
            detail.Target.IsOwnedByCurrentUser = detail.Target.OwnerUserId == user;
            foreach (var comment in detail.Comments)
            {
                comment.IsOwnedByCurrentUser = comment.UserId == user;
                (comment.CanEdit, comment.CanReply) = (comment.IsOwnedByCurrentUser && comment.Status == CommunityTargetCommentStatus.Active, comment.Status == CommunityTargetCommentStatus.Active);
                comment.CanReport = !comment.IsOwnedByCurrentUser && !comment.IsReportedByCurrentUser;
                comment.ReplyCount = detail.Comments.Count(c => c.ParentCommentId == comment.Id);
            }

            detail.AstroBinLinks.ForEach(link => link.IsOwnedByCurrentUser = link.AddedByUserId == user);
            return Results.Json(detail);
        });
        app.MapPost("/api/communitytarget/{id:guid}/upvotes/toggle", (Guid id) => changeDetail(d => d.Target.Id == id, d =>
        {
            d.Target.IsUpvotedByCurrentUser = !d.Target.IsUpvotedByCurrentUser;
            d.Target.UpvoteCount = Math.Max(0, d.Target.UpvoteCount + (d.Target.IsUpvotedByCurrentUser ? 1 : -1));
            return d.Target;
        }));
        app.MapPut("/api/communitytarget/{id:guid}/follow", (Guid id, CommunityTargetFollowSettingsDto request) => changeDetail(d => d.Target.Id == id, d =>
        {
            (d.MyFollowSettings, d.Target.IsFollowedByCurrentUser, request.CommunityTargetId) = (request, request.IsFollowing, id);
            return request;
        }));
        app.MapPost("/api/communitytarget/{id:guid}/comments", (HttpContext context, Guid id, CommunityTargetCommentUpsertDto request) => changeDetail(d => d.Target.Id == id, d =>
        {
            var parent = d.Comments.FirstOrDefault(c => c.Id == request.ParentCommentId);
            var comment = new CommunityTargetCommentDto
            {
                Id = Guid.NewGuid(), CommunityTargetId = id, ParentCommentId = parent?.Id, UserId = SignedInUserId(context), Body = request.Body, CreatedAt = DateTime.UtcNow,
                UserName = context.User.FindFirst("preferred_username")?.Value, UserDisplayName = context.User.FindFirst("name")?.Value,
                ParentCommentUserName = parent?.UserName, ParentCommentUserDisplayName = parent?.UserDisplayName
            };
            d.Comments.Add(comment);
            return comment;
        }));
        app.MapDelete("/api/communitytarget/comments/{commentId:guid}", (Guid commentId) => changeDetail(d => d.Comments.Any(c => c.Id == commentId), d =>
        {
            var comment = d.Comments.First(c => c.Id == commentId);
            comment.Status = CommunityTargetCommentStatus.DeletedByAuthor;
            return comment;
        }));
        app.MapPost("/api/communitytarget/comments/{commentId:guid}/reports", (Guid commentId) => changeDetail(d => d.Comments.Any(c => c.Id == commentId), d =>
        {
            var comment = d.Comments.First(c => c.Id == commentId);
            (comment.IsReportedByCurrentUser, comment.ReportCount) = (true, comment.ReportCount + 1);
            return comment;
        }));
        app.MapPost("/api/communitytarget/{id:guid}/astrobin-links", (HttpContext context, Guid id, CommunityTargetAstroBinLinkCreateDto request) => changeDetail(d => d.Target.Id == id, d =>
        {
            var link = fillLink(context, request.ReferenceUrl ?? request.AstroBinUrl, request.ImageUrl, new CommunityTargetAstroBinLinkDto { Id = Guid.NewGuid(), CommunityTargetId = id, CreatedAt = DateTime.UtcNow });
            d.AstroBinLinks.Add(link);
            return link;
        }));
        app.MapPut("/api/communitytarget/astrobin-links/{linkId:guid}", (HttpContext context, Guid linkId, CommunityTargetAstroBinLinkUpdateDto request) =>
            changeDetail(d => d.AstroBinLinks.Any(l => l.Id == linkId), d => fillLink(context, request.ReferenceUrl ?? request.AstroBinUrl, request.ImageUrl, d.AstroBinLinks.First(l => l.Id == linkId))));
        app.MapPost("/api/communitytarget/astrobin-links/{linkId:guid}/preferred", (Guid linkId) => changeDetail(d => d.AstroBinLinks.Any(l => l.Id == linkId), d =>
        {
            d.AstroBinLinks.ForEach(l => l.IsPreferredCardPreview = l.Id == linkId);
            return d.AstroBinLinks.First(l => l.Id == linkId);
        }));
        app.MapDelete("/api/communitytarget/astrobin-links/{linkId:guid}", (Guid linkId) =>
            changeDetail(d => d.AstroBinLinks.Any(l => l.Id == linkId), d => d.AstroBinLinks.RemoveAll(l => l.Id == linkId)));
        app.MapPost("/api/communitytarget/{id:guid}/integration-previews/publish", (HttpContext context, Guid id, PublishIntegrationPreviewToCommunityTargetDto request) =>
            Read<IntegrationPreviewDto>(store, $"api/cloud-storage/integration-previews/{request.IntegrationPreviewId}") is { } preview
                ? changeDetail(d => d.Target.Id == id, d =>
                {
                    var link = fillLink(context, null, null, new CommunityTargetAstroBinLinkDto { Id = Guid.NewGuid(), CommunityTargetId = id, CreatedAt = DateTime.UtcNow });
                    (link.SourceIntegrationPreviewId, link.Title) = (preview.Id, request.TitleOverride ?? preview.FilterName ?? preview.ImagingGoalLabel);
                    d.AstroBinLinks.ForEach(l => l.IsPreferredCardPreview = l.IsPreferredCardPreview && !request.SetAsPreferredPreview);
                    (link.IsPreferredCardPreview, link.IsPreviewable) = (request.SetAsPreferredPreview, true);
                    d.AstroBinLinks.Add(link);
                    return link;
                })
                : Results.NotFound());
        app.MapPut("/api/communitytarget/by-scheduled-target/{scheduledTargetId:guid}", (Guid scheduledTargetId, CommunityTargetUpsertDto request) =>
            changeDetail(d => d.Target.ScheduledTargetId == scheduledTargetId, d =>
            {
                (d.Target.VisibilityState, d.Target.CollaborationMode, d.Target.PublicDescriptionOverride) = (request.VisibilityState, request.CollaborationMode, request.PublicDescriptionOverride);
                return d.Target;
            }));

        // The community search: the kept public targets its query keeps (the scopes against the
        // signed-in user, the community, object, camera filter and equipment filters), sorted,
        // paged and counted, each with whether the user owns it.
        app.MapGet("/api/communitytarget/public", (HttpContext context) =>
        {
            var query = context.Request.Query;
            var me = SignedInUserId(context);
            var text = query["searchText"].ToString();
            bool Flag(string key) => query[key] == "true";
            double Number(string key, double otherwise) => double.TryParse(query[key], CultureInfo.InvariantCulture, out var n) ? n : otherwise;
            bool Within(double? value, string min, string max, string unknown) =>
                value is { } v ? v >= Number(min, double.MinValue) && v <= Number(max, double.MaxValue) : query[unknown] != "false";
            bool AnyOf(string key, string? value) => query[key].Count == 0 || query[key].Contains(value, StringComparer.OrdinalIgnoreCase);
            bool Metric(double? value, string name) =>
                (query["min" + name].Count == 0 && query["max" + name].Count == 0) || (value is not null && Within(value, "min" + name, "max" + name, string.Empty));
            var kept = (Read<List<CommunityTargetDto>>(store, "api/communitytarget/public") ?? []).Where(t =>
                (text.Length == 0 || new[] { t.Name, t.Description, t.DeepSkyObjectIdentifier, t.OwnerUserName, t.OwnerDisplayName }.Any(s => s?.Contains(text, StringComparison.OrdinalIgnoreCase) == true))
                && AnyOf("ownerUserName", t.OwnerUserName) && AnyOf("objectTypes", t.ObjectType) && AnyOf("catalogs", t.DeepSkyObjectIdentifier?.Split(' ')[0])
                && (!Flag("onlyOwnTargets") || t.OwnerUserId == me) && (!Flag("excludeOwnTargets") || t.OwnerUserId != me)
                && (!Flag("openCollaborationOnly") || t.HasOpenCollaborationProject) && (!Flag("followedTargetsOnly") || t.IsFollowedByCurrentUser)
                && (!Flag("mosaicOnly") || t.IsMosaic) && t.UpvoteCount >= Number("minUpvotes", 0) && t.CommentCount >= Number("minComments", 0)
                && t.AstroBinLinkCount >= Number("minAstroBinLinks", 0)
                && Within(t.MagnitudeV, "minMagnitude", "maxMagnitude", "includeUnknownMagnitude") && Within(t.SizeMaxArcmin, "minSize", "maxSize", "includeUnknownSize")
                && Within(t.RightAscension, "minRaHours", "maxRaHours", string.Empty) && Within(t.Declination, "minDecDegrees", "maxDecDegrees", string.Empty)
                && (query["cameraFilters"].Count == 0 || t.RelevantFilters.Any(f => AnyOf("cameraFilters", f.ToString())))
                && new[] { (t.MaxFocalLengthMm, "FocalLengthMm"), (t.MaxApertureMm, "ApertureMm"), (t.MaxPixelSizeMicrons, "PixelSizeMicrons"),
                    (t.MaxPixelScaleArcsecPerPixel, "PixelScaleArcsecPerPixel"), (t.MaxFovWidthArcmin, "FovWidthArcmin"), (t.MaxSkyPADegrees, "SkyPADegrees") }
                    .All(m => Metric(m.Item1, m.Item2))).ToList();
            Func<CommunityTargetDto, object?> key = query["sortField"].ToString() switch
            {
                "Name" => t => t.Name,
                "Owner" => t => t.OwnerDisplayName ?? t.OwnerUserName,
                "Popularity" => t => t.UpvoteCount,
                "SkyCoverageProgress" => t => t.PlannedExposureTotalSeconds > 0 ? t.CurrentExposureTotalSeconds / t.PlannedExposureTotalSeconds : 0d,
                "AstroBinRelevance" => t => t.AstroBinLinkCount,
                _ => t => t.LastCommunityActivityAt ?? t.CreatedAt
            };
            kept.ForEach(t => t.IsOwnedByCurrentUser = t.OwnerUserId == me);
            return new CommunityTargetSearchResponseDto
            {
                Items = (Flag("sortAscending") ? kept.OrderBy(key) : kept.OrderByDescending(key)).ThenBy(t => t.Name)
                    .Skip((int)Number("skip", 0)).Take((int)Number("take", int.MaxValue)).ToList(),
                TotalCount = kept.Count
            };
        });

        // The target-list "add" jobs: each named list gets an item built from the request (and the
        // kept catalogue object for from-dso), kept in the item collection the lists read.
        List<TargetListItemDto>? ListItems(ListItemRequest request)
        {
            var dso = request.DsoId is { } dsoId && store.Get($"{Catalogue}/{dsoId}") is { } kept ? ToDto(kept) : null;
            if (request.DsoId is not null && dso is null)
            {
                return null;
            }

            var lists = Read<List<TargetListDto>>(store, "api/targetlist") ?? [];
            return request.TargetListIds.Select(listId => new TargetListItemDto
            {
                Id = Guid.NewGuid(),
                UserId = lists.FirstOrDefault(l => l.Id == listId)?.UserId ?? Guid.Empty,
                TargetListId = listId,
                TargetListName = lists.FirstOrDefault(l => l.Id == listId)?.Name,
                Name = dso?.Identifier ?? request.Name ?? string.Empty,
                RightAscension = (dso?.RightAscension ?? request.RightAscension) / 15d,
                Declination = dso?.Declination ?? request.Declination,
                Description = request.Description,
                ObjectType = dso?.SimbadObjectType?.BaseType,
                MagnitudeV = dso?.MagnitudeV,
                Distance = dso?.Distance,
                SizeMinArcmin = dso?.SizeMinArcmin,
                SizeMaxArcmin = dso?.SizeMaxArcmin,
                PA = dso?.PositionAngle,
                DeepSkyObject = dso,
                Priority = request.Priority,
                Notes = request.Notes,
                HipsImageDataBase64 = SkyPreview,
                HipsImageContentType = "image/png",
                CreatedAt = DateTime.UtcNow
            }).ToList();
        }
        Func<ListItemRequest, IResult> addToLists = request =>
            ListItems(request) is { } items ? Results.Json(store.Post("api/targetlistitem", JsonSerializer.SerializeToNode(items, Web)!)) : Results.NotFound();
        app.MapPost("/api/targetlistitem/from-dso", addToLists);
        app.MapPost("/api/targetlistitem/from-coordinates", addToLists);

        // AstroBin: the kept image documents, searched by position (within the radius in degrees)
        // and by subject (or title), looked up by id or hash; an image's file is a plain
        // placeholder of its size.
        List<AstroBinImageDto> Images() => Read<List<AstroBinImageDto>>(store, "api/astrobin/images") ?? [];
        AstroBinImageDto? Image(string key) => Images().FirstOrDefault(i => i.Id.ToString() == key || i.Hash == key);
        IEnumerable<AstroBinImageDto> About(string subject) => Images().Where(i =>
            i.Subjects.Append(i.Title).Any(s => s.Replace(" ", string.Empty).Contains(subject.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase)));
        app.MapGet("/api/astrobin/search/coordinates", (double ra, double dec, double? radius, int? limit) => new AstroBinSearchResponseDto
        {
            Objects = Images().Where(i => i.RightAscension is { } r && i.Declination is { } d &&
                astronomy.CalculateAngularDistanceAsync(ra, dec, r, d).Result <= (radius ?? 1d)).Take(limit ?? 20).ToList()
        });
        app.MapGet("/api/astrobin/search/subject", (string subject, int? limit) => new AstroBinSearchResponseDto { Objects = About(subject).Take(limit ?? 20).ToList() });
        app.MapGet("/api/astrobin/best-images/{subject}", (string subject, int? count) => About(subject).Take(count ?? 1).ToList());
        app.MapPost("/api/astrobin/get-image", (AstroBinImageRequestDto request) =>
            Image(request.ImageId) is { } image ? Results.Json(image) : Results.NotFound());
        app.MapGet("/api/astrobin/image-file/{id}", (string id) =>
            Image(id) is { } image ? Results.File(PlainPng(image.Width ?? 800, image.Height ?? 600, 0x1e, 0x29, 0x3b), "image/png") : Results.NotFound());

        // The target lists, each with the count of the kept items it holds.
        app.MapGet("/api/targetlist", () =>
        {
            var items = Read<List<TargetListItemDto>>(store, "api/targetlistitem") ?? [];
            var lists = Read<List<TargetListDto>>(store, "api/targetlist") ?? [];
            lists.ForEach(l => l.ItemCount = items.Count(i => i.TargetListId == l.Id));
            return lists;
        });

        // Collaboration projects as 002's community services send them: a community target's kept
        // project (its applications, invited users, members, reviews) as the signed-in user sees it,
        // with what that user may do; an application carries the applicant's rig, from the kept
        // client configuration, as the page reads it; the project chat with the user's unread
        // messages; the public users the kept profiles and applications name, as suggestions.
        const string hub = $"{community}/collaboration/hub";
        string ProjectRoute(Guid targetId) => $"{community}/{targetId}/collaboration-project";
        (string Route, CommunityTargetCollaborationProjectDto Project)? Find(Func<CommunityTargetCollaborationProjectDto, bool> match) =>
            store.Routes().Where(r => r.StartsWith(community + "/") && r.EndsWith("/collaboration-project") && r.Count(c => c == '/') == 3)
                .Select(r => (r, Read<CommunityTargetCollaborationProjectDto>(store, r)!)).Where(p => match(p.Item2)).Cast<(string, CommunityTargetCollaborationProjectDto)?>().FirstOrDefault();
        (Guid Id, string? UserName, string? Name) Viewer(HttpContext context) =>
            (SignedInUserId(context), context.User.FindFirst("preferred_username")?.Value, context.User.FindFirst("name")?.Value);
        CommunityTargetDto? Target(Guid targetId) => Read<CommunityTargetDto>(store, $"{community}/public/{targetId}");
        List<CommunityPublicUserLookupDto> Users() => store.Routes().Where(r => r.StartsWith($"{community}/users/"))
            .Select(r => store.Get(r)).OfType<JsonObject>().Select(u => u.Deserialize<CommunityPublicUserLookupDto>(Web)!)
            .Concat(store.Routes().Where(r => r.EndsWith("/collaboration-project")).SelectMany(r => Read<CommunityTargetCollaborationProjectDto>(store, r)?.Applications ?? [])
                .Select(a => new CommunityPublicUserLookupDto { UserId = a.ApplicantUserId, UserName = a.ApplicantUserName ?? string.Empty, PublicLabel = a.ApplicantDisplayName ?? string.Empty }))
            .Where(u => u.UserId != Guid.Empty).DistinctBy(u => u.UserId).ToList();
        (EquipmentDto? Equipment, ObservatoryDto? Observatory) Setup(Guid? equipmentId, Guid? observatoryId) =>
            (store.Get($"api/equipments/{equipmentId}")?.Deserialize<EquipmentDto>(WebEnumNames), Read<ObservatoryDto>(store, $"api/observatories/{observatoryId}"));
        CommunityTargetCollaborationContributorRigDto Rig(EquipmentDto? equipment, ObservatoryDto? observatory, double? ra, double? dec, double rotation, bool mosaic, int panelsX, int panelsY, double overlap)
        {
            var fov = equipment?.CalculateEquipmentFOV() ?? (0, 0, "-");
            return new()
            {
                RightAscension = ra, Declination = dec, CameraName = equipment?.Camera?.Name, TelescopeName = equipment?.Telescope?.NameTelescope,
                EquipmentName = equipment?.NameOfEquipment, ObservatoryName = observatory?.Name, CameraPixelWidth = equipment?.Camera?.PixelX,
                CameraPixelHeight = equipment?.Camera?.PixelY, PixelSizeMicrons = equipment?.Camera?.PixelSize, FocalLengthMm = equipment?.EffectiveFocalLength,
                ApertureMm = equipment?.Telescope?.Aperture, FovWidthArcmin = fov.Width, FovHeightArcmin = fov.Height, RotationDegrees = rotation,
                PixelScaleArcsecPerPixel = equipment?.EffectiveFocalLength > 0 ? 206.265 * equipment.Camera?.PixelSize / equipment.EffectiveFocalLength : null,
                IsMosaic = mosaic, MosaicPanelsX = panelsX, MosaicPanelsY = panelsY, MosaicOverlapPercent = overlap
            };
        }
        CommunityTargetCollaborationContributionDto Member(Guid userId, string? userName, string? name) => new() { UserId = userId, UserName = userName, DisplayName = name };
        List<CommunityTargetTrustedCollaboratorDto> Trusted() => store.Get(hub)?["trustedCollaborators"]?.Deserialize<List<CommunityTargetTrustedCollaboratorDto>>(Web) ?? [];
        IResult Trust(CommunityTargetTrustedCollaboratorDto trusted)
        {
            store.Put(hub, new JsonObject { ["trustedCollaborators"] = JsonSerializer.SerializeToNode(Trusted().Where(t => t.UserId != trusted.UserId).Append(trusted), Web) }, merge: true);
            return Results.Json(trusted);
        }
        // A project's or a group's (circle's) chat, kept under the project's or the group's route.
        string Room(Guid roomId, CommunityGroupChatKind kind) =>
            kind == CommunityGroupChatKind.Circle ? $"{community}/collaboration/circles/{roomId}" : $"{community}/collaboration-project/{roomId}";
        CommunityGroupChatDto Chat(Guid roomId, Guid viewer, CommunityGroupChatKind kind = CommunityGroupChatKind.CollaborationProject)
        {
            var circle = kind == CommunityGroupChatKind.Circle;
            var chat = Read<CommunityGroupChatDto>(store, $"{Room(roomId, kind)}/chat") ?? new CommunityGroupChatDto { CollaborationProjectId = circle ? null : roomId, CircleId = circle ? roomId : null };
            var lastRead = store.Get($"{Room(roomId, kind)}/chat/read")?[viewer.ToString()]?.GetValue<DateTime>();
            chat.Messages.ForEach(m => m.IsSentByCurrentUser = m.SenderUserId == viewer);
            (chat.Kind, chat.CanPost, chat.CurrentUserLastReadAt, chat.MessageCount) = (kind, true, lastRead, chat.Messages.Count);
            chat.CircleName = circle ? (string?)store.Get(Room(roomId, kind))?["name"] : null;
            chat.UnreadCount = chat.Messages.Count(m => !m.IsSentByCurrentUser && m.CreatedAt > (lastRead ?? DateTime.MinValue));
            (chat.LastMessagePreview, chat.LastMessageAt) = (chat.Messages.LastOrDefault()?.Body, chat.Messages.LastOrDefault()?.CreatedAt);
            return chat;
        }
        CommunityGroupChatMessageDto Say(HttpContext context, Guid roomId, CommunityGroupChatKind kind, string body)
        {
            var viewer = Viewer(context);
            var chat = Chat(roomId, viewer.Id, kind);
            var message = new CommunityGroupChatMessageDto { Id = Guid.NewGuid(), SenderUserId = viewer.Id, SenderDisplayName = viewer.Name ?? viewer.UserName, Body = body, IsSentByCurrentUser = true, CreatedAt = DateTime.UtcNow };
            chat.Messages.Add(message);
            Keep(store, $"{Room(roomId, kind)}/chat", chat);
            return message;
        }
        JsonNode MarkRead(HttpContext context, Guid roomId, CommunityGroupChatKind kind) =>
            store.Put($"{Room(roomId, kind)}/chat/read", new JsonObject { [SignedInUserId(context).ToString()] = DateTime.UtcNow }, merge: true);
        CommunityTargetCollaborationProjectDto View(CommunityTargetCollaborationProjectDto project, (Guid Id, string? UserName, string? Name) viewer)
        {
            var target = Target(project.CommunityTargetId);
            var ownerId = target?.OwnerUserId ?? Guid.Empty;
            var owner = ownerId == viewer.Id;
            if (project.ContributionSummary.All(c => c.UserId != ownerId))
            {
                project.ContributionSummary.Insert(0, Member(ownerId, target?.OwnerUserName, target?.OwnerDisplayName));
            }

            var partners = project.ContributionSummary.Where(c => c.UserId != ownerId).Select(c => c.UserId).ToHashSet();
            var trusted = Trusted();
            foreach (var application in project.Applications)
            {
                var pending = application.Status == CommunityTargetCollaborationApplicationStatus.Pending;
                application.IsOwnedByCurrentUser = application.ApplicantUserId == viewer.Id;
                (application.CanWithdraw, application.CanDecide) = (application.IsOwnedByCurrentUser && pending, owner && pending);
                application.IsTrustedCollaborator = trusted.Any(t => t.UserId == application.ApplicantUserId);
                application.CanMarkAsTrustedCollaborator = owner && !pending && !application.IsTrustedCollaborator;
            }

            project.MyApplication = project.Applications.LastOrDefault(a => a.IsOwnedByCurrentUser);
            project.Applications = owner ? project.Applications : project.Applications.Where(a => a.IsOwnedByCurrentUser).ToList();
            (project.IsOwnedByCurrentUser, project.CanManage, project.IsAcceptedPartner, project.CanLeaveProject) = (owner, owner, partners.Contains(viewer.Id), partners.Contains(viewer.Id));
            project.IsInvitedUser = project.CanRespondToInvite = project.InvitedUsers.Any(u => u.UserId == viewer.Id);
            (project.AcceptedPartnerCount, project.HasCapacity, project.HasApplied, project.CanView) = (partners.Count, partners.Count < project.DesiredPartnerCount, project.MyApplication is not null, true);
            project.CanApply = !owner && !project.IsAcceptedPartner && project.MyApplication is null && project.HasCapacity
                               && project.Status is CommunityTargetCollaborationProjectStatus.Open or CommunityTargetCollaborationProjectStatus.Recruiting;
            project.CanAccessDedicatedChat = project.CanViewSharedCaptures = owner || project.IsAcceptedPartner;
            project.ProjectChatSummary = project.CanAccessDedicatedChat ? JsonSerializer.SerializeToNode(Chat(project.Id, viewer.Id), Web)!.Deserialize<CommunityGroupChatSummaryDto>(Web) : null;
            foreach (var member in project.ContributionSummary)
            {
                (member.IsProjectAdmin, member.CanManageMembership) = (member.UserId == ownerId, owner && member.UserId != ownerId);
                (member.CanLeaveProject, member.CanOpenScheduledTarget) = (member.UserId == viewer.Id && member.UserId != ownerId, member.UserId == viewer.Id && member.HasScheduledTarget);
            }

            project.ReviewableUsers = project.CanAccessDedicatedChat
                ? project.ContributionSummary.Where(c => c.UserId != viewer.Id).Select(c => new CommunityTargetCollaborationReviewTargetDto
                {
                    UserId = c.UserId, UserDisplayName = c.DisplayName ?? c.UserName, CanReview = true,
                    HasReviewFromCurrentUser = project.Reviews.Any(r => r.ReviewerUserId == viewer.Id && r.ReviewedUserId == c.UserId)
                }).ToList()
                : [];
            foreach (var review in project.Reviews)
            {
                review.IsOwnedByCurrentUser = review.CanEdit = review.ReviewerUserId == viewer.Id;
                review.CanReport = !review.IsOwnedByCurrentUser && !review.IsReportedByCurrentUser;
            }

            return project;
        }
        IResult Answer((string Route, CommunityTargetCollaborationProjectDto Project)? kept, HttpContext context,
            Func<CommunityTargetCollaborationProjectDto, (Guid Id, string? UserName, string? Name), object?> change)
        {
            if (kept is not { } found)
            {
                return Results.NotFound();
            }

            var answer = change(found.Project, Viewer(context));
            Keep(store, found.Route, found.Project);
            return Results.Json(answer ?? View(Read<CommunityTargetCollaborationProjectDto>(store, found.Route)!, Viewer(context)));
        }
        CommunityTargetCollaborationApplicationDto? Application(CommunityTargetCollaborationProjectDto project, Guid applicationId) =>
            project.Applications.FirstOrDefault(a => a.Id == applicationId);

        app.MapGet($"/{community}/{{targetId:guid}}/collaboration-project", (HttpContext context, Guid targetId) =>
            Read<CommunityTargetCollaborationProjectDto>(store, ProjectRoute(targetId)) is { } project ? Results.Json(View(project, Viewer(context))) : Results.NotFound());
        app.MapPut($"/{community}/{{targetId:guid}}/collaboration-project", (HttpContext context, Guid targetId, CommunityTargetCollaborationProjectUpsertDto request) =>
        {
            var project = Read<CommunityTargetCollaborationProjectDto>(store, ProjectRoute(targetId))
                          ?? new CommunityTargetCollaborationProjectDto { Id = Guid.NewGuid(), CommunityTargetId = targetId, InviteCode = Guid.NewGuid().ToString("N")[..12], CreatedAt = DateTime.UtcNow };
            (project.Title, project.Status, project.Visibility, project.TargetingMode, project.DesiredPartnerCount) =
                (request.Title, request.Status, request.Visibility, request.TargetingMode, request.DesiredPartnerCount);
            (project.Summary, project.PartnerPreferences, project.UpdatedAt) = (request.Summary, request.PartnerPreferences, DateTime.UtcNow);
            (project.PreferSameSetup, project.PreferSimilarFieldOfView, project.PreferSameFilters) = (request.PreferSameSetup, request.PreferSimilarFieldOfView, request.PreferSameFilters);
            project.AllowedCircles = request.AllowedCircleIds.Select(id => Read<CommunityTargetCollaborationCircleSummaryDto>(store, $"{community}/collaboration/circles/{id}")).OfType<CommunityTargetCollaborationCircleSummaryDto>().ToList();
            project.InvitedUsers = Users().Where(u => request.InvitedUserNames.Contains(u.UserName, StringComparer.OrdinalIgnoreCase))
                .Select(u => new CommunityTargetCollaborationUserDto { UserId = u.UserId, UserName = u.UserName, UserDisplayName = u.PublicLabel, AddedAt = DateTime.UtcNow }).ToList();
            Keep(store, ProjectRoute(targetId), project);
            return View(project, Viewer(context));
        });
        app.MapPost($"/{community}/{{targetId:guid}}/collaboration-project/applications", (HttpContext context, Guid targetId, CommunityTargetCollaborationApplicationUpsertDto request) =>
            Answer(Find(p => p.CommunityTargetId == targetId), context, (project, viewer) =>
            {
                var configuration = Read<ClientConfigurationDto>(store, $"api/client/configurations/{request.ClientConfigurationId}");
                var (equipment, observatory) = Setup(configuration?.EquipmentId, configuration?.ObservatoryId);
                var fov = equipment?.CalculateEquipmentFOV() ?? (0, 0, "-");
                var rig = Rig(equipment, observatory, request.RightAscension, request.Declination, request.RotationDegrees, request.IsMosaic, request.MosaicPanelsX, request.MosaicPanelsY, request.MosaicOverlapPercent);
                var snapshot = new JsonObject
                {
                    ["RightAscension"] = rig.RightAscension, ["Declination"] = rig.Declination, ["ImagingSoftware"] = configuration?.ImagingSoftware,
                    ["CameraName"] = rig.CameraName, ["TelescopeName"] = rig.TelescopeName, ["TelescopeApertureMm"] = rig.ApertureMm,
                    ["TelescopeFocalLengthMm"] = equipment?.Telescope?.FocalLength, ["BarlowReducer"] = equipment?.Telescope?.BarlowReducer,
                    ["CameraPixelSizeMicrons"] = rig.PixelSizeMicrons, ["CameraPixelWidth"] = rig.CameraPixelWidth, ["CameraPixelHeight"] = rig.CameraPixelHeight,
                    ["ObservatoryLatitude"] = observatory?.Latitude, ["ObservatoryLongitude"] = observatory?.Longitude, ["ObservatoryBortleClass"] = observatory?.BortleClass,
                    ["ObservatorySkyQualityMpsas"] = observatory?.SkyQualityMpsas, ["HasRotator"] = equipment?.HasRotator ?? false, ["RotationDegrees"] = request.RotationDegrees,
                    ["IsMosaic"] = request.IsMosaic, ["MosaicPanelsX"] = request.MosaicPanelsX, ["MosaicPanelsY"] = request.MosaicPanelsY,
                    ["MosaicOverlapPercent"] = request.MosaicOverlapPercent, ["MosaicUsesRotator"] = request.MosaicUseRotator,
                    ["FrameFovWidthArcmin"] = fov.Width, ["FrameFovHeightArcmin"] = fov.Height
                };
                var application = new CommunityTargetCollaborationApplicationDto
                {
                    Id = Guid.NewGuid(), CollaborationProjectId = project.Id, ApplicantUserId = viewer.Id, ApplicantUserName = viewer.UserName, ApplicantDisplayName = viewer.Name,
                    Message = request.Message, ClientConfigurationId = request.ClientConfigurationId, ClientName = configuration?.ImagingSoftware,
                    ObservatoryId = observatory?.Id, ObservatoryName = observatory?.Name, EquipmentId = equipment?.Id, EquipmentName = equipment?.NameOfEquipment,
                    SetupSummary = "am-rig-snapshot:" + snapshot.ToJsonString(), FieldOfViewSummary = fov.Item3, CreatedAt = DateTime.UtcNow
                };
                project.Applications.Add(application);
                return application;
            }));
        app.MapDelete($"/{community}/collaboration-project/applications/{{applicationId:guid}}", (HttpContext context, Guid applicationId) =>
            Answer(Find(p => Application(p, applicationId) is not null), context, (project, _) => project.Applications.RemoveAll(a => a.Id == applicationId)));
        app.MapPut($"/{community}/collaboration-project/applications/{{applicationId:guid}}", (HttpContext context, Guid applicationId, CommunityTargetCollaborationApplicationDecisionDto request) =>
            Answer(Find(p => Application(p, applicationId) is not null), context, (project, _) =>
            {
                var application = Application(project, applicationId)!;
                (application.Status, application.DecisionNote, application.DecidedAt) = (request.Status, request.DecisionNote, DateTime.UtcNow);
                if (request.Status == CommunityTargetCollaborationApplicationStatus.Accepted && project.ContributionSummary.All(c => c.UserId != application.ApplicantUserId))
                {
                    project.ContributionSummary.Add(Member(application.ApplicantUserId, application.ApplicantUserName, application.ApplicantDisplayName));
                }

                return application;
            }));
        app.MapPost($"/{community}/collaboration/projects/{{projectId:guid}}/invites", (HttpContext context, Guid projectId, CommunityTargetCollaborationProjectInviteDto request) =>
            Users().FirstOrDefault(u => string.Equals(u.UserName, request.UserName, StringComparison.OrdinalIgnoreCase)) is not { } user
                ? Results.BadRequest($"No public user @{request.UserName}.")
                : Answer(Find(p => p.Id == projectId), context, (project, _) =>
                {
                    project.InvitedUsers.RemoveAll(u => u.UserId == user.UserId);
                    project.InvitedUsers.Add(new CommunityTargetCollaborationUserDto { UserId = user.UserId, UserName = user.UserName, UserDisplayName = user.PublicLabel, AddedAt = DateTime.UtcNow });
                    return null;
                }));
        app.MapPut($"/{community}/collaboration/projects/{{projectId:guid}}/invite-response", (HttpContext context, Guid projectId, CommunityTargetCollaborationProjectInviteDecisionDto request) =>
            Answer(Find(p => p.Id == projectId), context, (project, viewer) =>
            {
                if (project.InvitedUsers.RemoveAll(u => u.UserId == viewer.Id) > 0 && request.Accept && project.ContributionSummary.All(c => c.UserId != viewer.Id))
                {
                    project.ContributionSummary.Add(Member(viewer.Id, viewer.UserName, viewer.Name));
                }

                return null;
            }));
        app.MapPut($"/{community}/{{targetId:guid}}/collaboration-project/my-scheduler-target", (HttpContext context, Guid targetId, CommunityTargetCollaborationSetupAssignmentDto request) =>
            Answer(Find(p => p.CommunityTargetId == targetId), context, (project, viewer) =>
            {
                var member = project.ContributionSummary.FirstOrDefault(c => c.UserId == viewer.Id);
                var scheduled = Read<ScheduledTargetDto>(store, $"api/scheduler/targets/{request.ScheduledTargetId}");
                var (equipment, observatory) = Setup(request.EquipmentId, request.ObservatoryId);
                if (member is not null)
                {
                    (member.ScheduledTargetId, member.ScheduledTargetName, member.HasScheduledTarget) = (request.ScheduledTargetId, scheduled?.Name, request.ScheduledTargetId is not null);
                    member.DisplayRig = Rig(equipment, observatory, scheduled?.RightAscension, scheduled?.Declination, scheduled?.PA ?? 0,
                        scheduled?.IsMosaic ?? false, scheduled?.MosaicPanelsX ?? 1, scheduled?.MosaicPanelsY ?? 1, scheduled?.MosaicOverlapPercent ?? 10);
                    (member.DisplayRig.ScheduledTargetId, member.DisplayRig.ScheduledTargetName) = (member.ScheduledTargetId, member.ScheduledTargetName);
                }

                return null;
            }));
        app.MapPut($"/{community}/collaboration-project/{{projectId:guid}}/reviews", (HttpContext context, Guid projectId, CommunityTargetCollaborationReviewUpsertDto request) =>
            Answer(Find(p => p.Id == projectId), context, (project, viewer) =>
            {
                var reviewed = project.ContributionSummary.FirstOrDefault(c => c.UserId == request.ReviewedUserId);
                project.Reviews.RemoveAll(r => r.ReviewerUserId == viewer.Id && r.ReviewedUserId == request.ReviewedUserId);
                var review = new CommunityTargetCollaborationReviewDto
                {
                    Id = Guid.NewGuid(), CollaborationProjectId = project.Id, CommunityTargetId = project.CommunityTargetId, CollaborationProjectTitle = project.Title,
                    ReviewerUserId = viewer.Id, ReviewerUserName = viewer.UserName, ReviewerDisplayName = viewer.Name, ReviewedUserId = request.ReviewedUserId,
                    ReviewedUserName = reviewed?.UserName, ReviewedUserDisplayName = reviewed?.DisplayName, CollaborationRating = request.CollaborationRating,
                    WouldCollaborateAgain = request.WouldCollaborateAgain, ReviewNote = request.ReviewNote, IsVisible = request.IsVisible, CreatedAt = DateTime.UtcNow
                };
                project.Reviews.Add(review);
                return review;
            }));
        app.MapPost($"/{community}/collaboration-project/reviews/{{reviewId:guid}}/report", (HttpContext context, Guid reviewId) =>
            Answer(Find(p => p.Reviews.Any(r => r.Id == reviewId)), context, (project, _) =>
            {
                var review = project.Reviews.First(r => r.Id == reviewId);
                (review.ReportCount, review.IsReportedByCurrentUser) = (review.ReportCount + 1, true);
                return review;
            }));

        // Trusted collaborators: an application's applicant joins the kept ones the hub names.
        app.MapPost($"/{community}/collaboration/trusted-collaborators/{{applicationId:guid}}", (Guid applicationId) =>
        {
            if (Find(p => Application(p, applicationId) is not null) is not { } found)
            {
                return Results.NotFound();
            }

            var application = Application(found.Project, applicationId)!;
            return Trust(new CommunityTargetTrustedCollaboratorDto
            {
                UserId = application.ApplicantUserId, UserName = application.ApplicantUserName, UserDisplayName = application.ApplicantDisplayName,
                AddedFromCommunityTargetId = found.Project.CommunityTargetId, AddedFromCommunityTargetName = Target(found.Project.CommunityTargetId)?.Name, CreatedAt = DateTime.UtcNow
            });
        });
        app.MapDelete($"/{community}/collaboration/trusted-collaborators/{{userId:guid}}", (Guid userId) =>
        {
            var trusted = Trusted();
            store.Put(hub, new JsonObject { ["trustedCollaborators"] = JsonSerializer.SerializeToNode(trusted.Where(t => t.UserId != userId), Web) }, merge: true);
            return trusted.Any(t => t.UserId == userId) ? Results.Ok() : Results.NotFound();
        });

        // The project chat: its messages, and when each user last read them.
        app.MapGet($"/{community}/collaboration-project/{{projectId:guid}}/chat", (HttpContext context, Guid projectId) => Chat(projectId, Viewer(context).Id));
        app.MapPost($"/{community}/collaboration-project/{{projectId:guid}}/chat/messages", (HttpContext context, Guid projectId, CommunityGroupChatSendDto request) =>
            Say(context, projectId, CommunityGroupChatKind.CollaborationProject, request.Body));
        app.MapPut($"/{community}/collaboration-project/{{projectId:guid}}/chat/read", (HttpContext context, Guid projectId) =>
            MarkRead(context, projectId, CommunityGroupChatKind.CollaborationProject));
        app.MapGet($"/{community}/users/suggestions", (string? query, int? take) =>
            Users().Where(u => $"{u.UserName} {u.PublicLabel}".Contains(query ?? string.Empty, StringComparison.OrdinalIgnoreCase)).Take(take ?? 8));

        MapCloudStorage(app, store, rules);

        // The imaging client: its target queue (kept items of every client, in order, with the
        // target's name), its scheduler mode and manual current filter in its kept status, the
        // commands sent to it and its history, the temporary skips (kept by target id; clearing one
        // answers the target) and its night reports, made from the sessions of its configured
        // equipment's targets that night and the kept frames of the night (noon to noon) that are
        // the client's or those sessions' targets' (imported frames carry no client).
        const string statuses = "api/client/commands/clients-status-lite", queue = "api/client/queue", commands = "api/client/commands";
        const string skips = "api/scheduler/targets/temporary-skips", reports = "api/night-reports/report";
        JsonObject? ClientStatus(Guid clientId, Action<JsonObject>? change = null)
        {
            var kept = store.Get(statuses) as JsonArray ?? [];
            var status = kept.OfType<JsonObject>().FirstOrDefault(s => Read<Guid?>(s, "clientLicenseId") == clientId);
            if (status is not null && change is not null)
            {
                change(status);
                store.Put(statuses, kept, merge: false);
            }

            return status;
        }

        List<KeptQueueItem> ClientQueue(Guid clientId) =>
            (Read<List<KeptQueueItem>>(store, queue) ?? []).Where(q => q.ClientLicenseId == clientId).OrderBy(q => q.QueueOrder).ToList();
        void Renumber(List<KeptQueueItem> items)
        {
            for (var i = 0; i < items.Count; i++)
            {
                items[i].QueueOrder = i + 1;
                Keep(store, $"{queue}/{items[i].Id}", items[i]);
            }
        }

        app.MapGet("/api/client/queue/{clientLicenseId:guid}", (Guid clientLicenseId) => ClientQueue(clientLicenseId));
        app.MapPost("/api/client/queue", (AddToQueueDto request) =>
        {
            if (store.Get($"{targets}/{request.ScheduledTargetId}")?.Deserialize<ScheduledTargetDto>(WebEnumNames) is not { } target)
            {
                return Results.NotFound();
            }

            var item = new KeptQueueItem
            {
                Id = Guid.NewGuid(), ClientLicenseId = request.ClientLicenseId, ScheduledTargetId = target.Id, TargetName = target.Name,
                RightAscension = target.RightAscension, Declination = target.Declination, QueueOrder = ClientQueue(request.ClientLicenseId).Count + 1,
                Status = QueueItemStatus.Pending, TotalExposures = target.ImagingGoals.Sum(g => g.GoalExposureCount),
                CompletedExposures = target.ImagingGoals.Sum(g => g.CompletedExposures), ProgressPercent = (int)target.CompletionPercentage
            };
            Keep(store, $"{queue}/{item.Id}", item);
            return Results.Json(item);
        });
        app.MapDelete("/api/client/queue/item/{id:guid}", (Guid id) =>
        {
            if (Read<KeptQueueItem>(store, $"{queue}/{id}") is not { } item)
            {
                return Results.NotFound();
            }

            store.Delete($"{queue}/{id}");
            Renumber(ClientQueue(item.ClientLicenseId));
            return Results.NoContent();
        });
        app.MapPut("/api/client/queue/reorder", (ReorderQueueDto request) =>
        {
            Renumber(ClientQueue(request.ClientLicenseId).OrderBy(q => request.QueueItemIds.IndexOf(q.Id) is var i and >= 0 ? i : int.MaxValue).ToList());
            return Results.NoContent();
        });
        app.MapPut("/api/client/queue/item/{id:guid}/status", async (Guid id, HttpRequest request) =>
        {
            if (Read<KeptQueueItem>(store, $"{queue}/{id}") is not { } item)
            {
                return Results.NotFound();
            }

            // The body is { "status": "<name>" }.
            item.Status = (await request.ReadFromJsonAsync<KeptQueueItem>(WebEnumNames))!.Status;
            Keep(store, $"{queue}/{id}", item);
            return Results.Json(item);
        });
        app.MapDelete("/api/client/queue/{clientLicenseId:guid}", (Guid clientLicenseId) =>
        {
            ClientQueue(clientLicenseId).ForEach(q => store.Delete($"{queue}/{q.Id}"));
            return Results.NoContent();
        });
        app.MapPut("/api/client/queue/{clientLicenseId:guid}/scheduler-mode", (Guid clientLicenseId, UpdateSchedulerModeDto request) =>
            ClientStatus(clientLicenseId, s => s["schedulerMode"] = (int)request.Mode) is not null ? Results.Json(request) : Results.NotFound());
        app.MapPost("/api/client/commands/manual-current-filter", (SetManualCurrentFilterDto request) =>
            ClientStatus(request.ClientLicenseId, s => s["currentFilter"] = request.CurrentFilter) is { } status ? Results.Json(status) : Results.NotFound());

        Func<Guid, int?, List<RemoteCommandDto>> commandHistory = (clientLicenseId, take) => (Read<List<RemoteCommandDto>>(store, commands) ?? [])
            .Where(c => c.ClientLicenseId == clientLicenseId).OrderByDescending(c => c.CreatedAt).Take(take ?? 50).ToList();
        app.MapPost("/api/client/commands", (CreateRemoteCommandDto request) =>
        {
            var command = new RemoteCommandDto
            {
                Id = Guid.NewGuid(), ClientLicenseId = request.ClientLicenseId, CommandType = request.CommandType, Note = request.Note,
                CreatedAt = DateTime.UtcNow, Status = RemoteCommandStatus.Pending
            };
            Keep(store, $"{commands}/{command.Id}", command);
            return command;
        });
        app.MapGet("/api/client/commands/history/{clientLicenseId:guid}", commandHistory);
        app.MapGet("/api/client/commands/history-lite/{clientLicenseId:guid}", commandHistory);
        app.MapGet("/api/client/commands/{clientLicenseId:guid}/sequence-snapshot", (Guid clientLicenseId) =>
        {
            if (ClientStatus(clientLicenseId) is not { } status)
            {
                return Results.NotFound();
            }

            status["pendingCommands"] = commandHistory(clientLicenseId, int.MaxValue).Count(c => c.Status == RemoteCommandStatus.Pending);
            return Results.Json(status);
        });

        app.MapGet($"/{skips}", (Guid? equipmentId, int? take) => (Read<List<ScheduledTargetTemporarySkipDto>>(store, skips) ?? [])
            .Select(s => (Skip: s, Target: store.Get($"{targets}/{s.Id}")?.Deserialize<ScheduledTargetDto>(WebEnumNames)))
            .Where(s => (equipmentId is null || s.Target?.EquipmentId == equipmentId) && !(s.Skip.TemporaryInactiveUntilUtc <= DateTime.UtcNow))
            .Select(s =>
            {
                s.Skip.Name ??= s.Target?.Name;
                return s.Skip;
            }).OrderBy(s => s.TemporaryInactiveUntilUtc).Take(take ?? 25));
        app.MapPost("/api/scheduler/targets/{id:guid}/clear-temporary-skip", (Guid id) =>
        {
            store.Delete($"{skips}/{id}");
            return store.Get($"{targets}/{id}") is { } target ? Results.Json(target) : Results.NotFound();
        });

        app.MapPost("/api/night-reports/generate", (GenerateNightReportDto request) =>
        {
            var night = request.NightDate.Date;
            var equipmentId = (Read<List<ClientConfigurationDto>>(store, "api/client/configurations") ?? []).FirstOrDefault(c => c.ClientLicenseId == request.ClientLicenseId)?.EquipmentId;
            var clientTargets = (store.Get(targets)?.Deserialize<List<ScheduledTargetDto>>(WebEnumNames) ?? []).Where(t => t.EquipmentId == equipmentId).Select(t => t.Id).ToHashSet();
            var sessions = (store.Get("api/scheduler/sessions")?.Deserialize<List<ScheduledSessionDto>>(WebEnumNames) ?? [])
                .Where(s => s.SessionDate.Date == night && clientTargets.Contains(s.ScheduledTargetId)).ToList();
            var frames = (Read<List<CapturedImageDto>>(store, captured) ?? []).Where(f => f.CapturedAt.AddHours(-12).Date == night &&
                (f.ClientLicenseId == request.ClientLicenseId || sessions.Any(s => s.ScheduledTargetId == f.ScheduledTargetId))).ToList();
            if (frames.Count == 0 && sessions.Count == 0)
            {
                return Results.NotFound($"No captures or sessions on the night of {night:yyyy-MM-dd}");
            }

            var accepted = frames.Count(f => f.IsAccepted);
            var start = sessions.Select(s => s.StartTimeUtc).Concat(frames.Select(f => f.CapturedAt)).Min();
            var end = sessions.Select(s => s.EndTimeUtc).Concat(frames.Select(f => f.CapturedAt.AddSeconds(f.ExposureTimeSeconds))).Max();
            var report = new KeptNightReport
            {
                // A night generated again replaces its kept report.
                Id = (Read<List<KeptNightReport>>(store, reports) ?? []).FirstOrDefault(r => r.ClientLicenseId == request.ClientLicenseId && r.NightDate == night)?.Id ?? Guid.NewGuid(),
                ClientLicenseId = request.ClientLicenseId, NightDate = night, SessionStart = start, SessionEnd = end, TotalDurationHours = (end - start).TotalHours,
                TotalExposures = frames.Count, SuccessfulExposures = accepted, FailedExposures = frames.Count - accepted,
                SuccessRate = frames.Count > 0 ? 100d * accepted / frames.Count : 0, TotalIntegrationMinutes = frames.Where(f => f.IsAccepted).Sum(f => f.ExposureTimeSeconds) / 60d,
                AverageHfr = frames.Select(f => f.HfdPixels).Average(), AverageGuideRmsArcsec = frames.Select(f => f.GuidingRmsArcsec).Average()
            };
            Keep(store, $"{reports}/{report.Id}", report);
            return Results.Json(report);
        });
        app.MapGet("/api/night-reports/{clientLicenseId:guid}", (Guid clientLicenseId, int? take, int? skip, int? year, int? month) =>
            (Read<List<KeptNightReport>>(store, reports) ?? [])
            .Where(r => r.ClientLicenseId == clientLicenseId && (year is null || r.NightDate.Year == year) && (month is null || r.NightDate.Month == month))
            .OrderByDescending(r => r.NightDate).Skip(skip ?? 0).Take(take ?? 30));
        // The backend renders the report as a PDF; this stand-in makes a plain one-page PDF listing its figures as text.
        app.MapGet($"/{reports}/{{id:guid}}/pdf", (Guid id) => Read<KeptNightReport>(store, $"{reports}/{id}") is { } r
            ? Results.File(PlainPdf(string.Create(CultureInfo.InvariantCulture,
                $"Night report {r.NightDate:yyyy-MM-dd}: {(string?)ClientStatus(r.ClientLicenseId)?["clientName"]}\nSession {r.SessionStart:u} to {r.SessionEnd:u} ({r.TotalDurationHours:F1} h)\n" +
                $"Exposures {r.TotalExposures}: {r.SuccessfulExposures} accepted, {r.FailedExposures} rejected ({r.SuccessRate:F0} %)\n" +
                $"Integration {r.TotalIntegrationMinutes:F0} min\nAverage HFR {r.AverageHfr:F2} px, guiding RMS {r.AverageGuideRmsArcsec:F2}\"")), "application/pdf", $"NightReport_{r.NightDate:yyyy-MM-dd}.pdf")
            : Results.NotFound());

        // Sky previews, AstroBin images, panel goals and the filtered target lists: the backend's
        // sky-survey render is not rebuilt, so each kept scheduled target and bookmark without a
        // preview carries SkyPreview (the seed's here, new ones where they are added), which
        // regenerate-hips-image and hips-image answer; an AstroBin image (a kept image document, by
        // id, hash or link) is set on and cleared from the kept target or bookmark; a panel's goals
        // and its base goals' counts change that panel in its kept target; the by-observatory,
        // by-equipment and for-scheduling lists are the kept targets of that observatory and equipment.
        const string bookmarks = "api/targetlistitem";
        foreach (var route in new[] { targets, bookmarks })
        {
            if (store.Get(route) is JsonArray kept)
            {
                kept.OfType<JsonObject>().ToList().ForEach(d => Preview(d));
                store.Put(route, kept, merge: false);
            }
        }

        app.MapPost("/api/targetlistitem", (JsonObject item) => Results.Json(store.Post(bookmarks, Preview(item)), statusCode: StatusCodes.Status201Created));
        Func<Guid, IResult> preview = itemId =>
        {
            if (store.Get($"{bookmarks}/{itemId}") is not JsonObject item)
            {
                return Results.NotFound();
            }

            var kept = store.Put($"{bookmarks}/{itemId}", Preview(item), merge: false);
            return Results.Json(new TargetListItemImageDto
            {
                Id = itemId, TargetListItemId = itemId, ImageDataBase64 = (string)kept["hipsImageDataBase64"]!, ContentType = (string?)kept["hipsImageContentType"] ?? "image/png",
                Format = "png", Width = SkyPreviewSize, Height = SkyPreviewSize, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
            });
        };
        app.MapPost("/api/targetlistitem/{itemId:guid}/regenerate-hips-image", preview);
        app.MapGet("/api/targetlist/hips-image/{itemId:guid}", preview);

        IResult AssignAstroBin(string route, string? key)
        {
            var image = key is null ? null : Image(key.TrimEnd('/').Split('/')[^1]);
            if (store.Get(route) is not JsonObject kept || (key is not null && image is null))
            {
                return Results.NotFound();
            }

            (kept["astroBinImageId"], kept["astroBinImageUrl"]) = (image?.Id.ToString(), image?.UrlRegular);
            (kept["astroBinCachedImageDataBase64"], kept["astroBinCachedImageContentType"]) = (null, null);
            store.Put(route, kept, merge: false);
            return Results.Json(new { AstroBinImageId = image?.Id.ToString(), AstroBinImageUrl = image?.UrlRegular });
        }

        app.MapPost("/api/scheduler/targets/{id:guid}/assign-astrobin-image", (Guid id, AstroBinAssignment request) => AssignAstroBin($"{targets}/{id}", request.AstroBinImageUrl));
        app.MapDelete("/api/scheduler/targets/{id:guid}/remove-astrobin-image", (Guid id) => AssignAstroBin($"{targets}/{id}", null));
        app.MapPost("/api/targetlistitem/{itemId:guid}/assign-astrobin-image", (Guid itemId, AstroBinAssignment request) => AssignAstroBin($"{bookmarks}/{itemId}", request.AstroBinImageId));
        app.MapDelete("/api/targetlistitem/{itemId:guid}/remove-astrobin-image", (Guid itemId) => AssignAstroBin($"{bookmarks}/{itemId}", null));

        app.MapPut("/api/scheduler/targets/panels/{panelId:guid}/goals", (Guid panelId, List<PanelImagingGoalDto> goals) =>
            EditPanels(PanelTarget(panelId), (id, panel) => { if (id == panelId) panel["imagingGoals"] = JsonSerializer.SerializeToNode(goals, Web); }));
        app.MapPut("/api/scheduler/targets/panels/{panelId:guid}/base-goal-completion", (Guid panelId, List<PanelImagingGoalDto> goals) =>
            EditPanels(PanelTarget(panelId), (id, panel) => { if (id == panelId) SetBaseGoals(panel, goals); }));

        JsonArray TargetsOf(Guid? observatoryId, Guid? equipmentId) => new((store.Get(targets) as JsonArray ?? []).OfType<JsonObject>()
            .Where(t => (observatoryId is null || Read<Guid>(t, "observatoryId") == observatoryId) && (equipmentId is null || Read<Guid>(t, "equipmentId") == equipmentId))
            .Select(t => t.DeepClone()).ToArray());
        // Asked for, each target carries the summary of its kept frames, as the target cards read it.
        app.MapGet("/api/scheduler/targets/by-observatory/{id:guid}", (Guid id, bool? includeCapturedImagesSummary) =>
        {
            var kept = TargetsOf(id, null);
            foreach (var target in includeCapturedImagesSummary == true ? kept.OfType<JsonObject>() : [])
            {
                target["capturedImagesSummary"] = JsonSerializer.SerializeToNode(Summary(Read<Guid>(target, "id")), Web);
            }

            return kept;
        });
        app.MapGet("/api/scheduler/targets/by-equipment/{id:guid}", (Guid id) => TargetsOf(null, id));
        app.MapGet("/api/scheduler/targets/for-scheduling", (Guid observatoryId, Guid equipmentId) => TargetsOf(observatoryId, equipmentId));

        // Read state, defaults and look-ups over kept collections: notifications marked read (one
        // or all) and their unread count; exposure templates with their kept observatory's and
        // equipment's names; one observatory made the default; a catalogue object's observation
        // notes; the image collection by file (path or checksum) and by scheduled target; the
        // global layout default kept under its page and device, where its GET and DELETE find it.
        const string notifications = "api/notifications", templates = "api/scheduler/exposure-templates", astroImages = "api/astroimage";
        List<NotificationDto> Notifications() => Read<List<NotificationDto>>(store, notifications) ?? [];
        app.MapPut("/api/notifications/{id:guid}/read", (Guid id) => store.Get($"{notifications}/{id}") is null
            ? Results.NotFound()
            : Results.Json(store.Put($"{notifications}/{id}", new JsonObject { ["read"] = true }, merge: true)));
        app.MapPut("/api/notifications/mark-all-read", () =>
        {
            var unread = Notifications().Where(n => !n.Read).ToList();
            unread.ForEach(n => store.Put($"{notifications}/{n.Id}", new JsonObject { ["read"] = true }, merge: true));
            return unread.Count;
        });
        app.MapGet("/api/notifications/unread-count", () => Notifications().Count(n => !n.Read));

        ExposureTemplateDto Named(ExposureTemplateDto template)
        {
            var (equipment, observatory) = Setup(template.EquipmentId ?? Guid.Empty, template.ObservatoryId ?? Guid.Empty);
            (template.EquipmentName, template.ObservatoryName) = (equipment?.NameOfEquipment, observatory?.Name);
            return template;
        }
        app.MapGet($"/{templates}", () => (Read<List<ExposureTemplateDto>>(store, templates) ?? []).Select(Named));
        app.MapGet($"/{templates}/{{id:guid}}", (Guid id) =>
            Read<ExposureTemplateDto>(store, $"{templates}/{id}") is { } template ? Results.Json(Named(template)) : Results.NotFound());

        app.MapPut("/api/observatories/{id:guid}/default", (Guid id) =>
        {
            if (store.Get($"api/observatories/{id}") is null)
            {
                return Results.NotFound();
            }

            (Read<List<ObservatoryDto>>(store, "api/observatories") ?? []).ForEach(o =>
                store.Put($"api/observatories/{o.Id}", new JsonObject { ["isDefault"] = o.Id == id }, merge: true));
            return Results.Json(store.Get($"api/observatories/{id}"));
        });

        app.MapGet("/api/observationnotes/deepskyobject/{dsoId:guid}", (Guid dsoId) =>
            (store.Get("api/observationnotes") as JsonArray ?? []).OfType<JsonObject>().Where(n => Read<Guid?>(n, "deepSkyObjectId") == dsoId));

        AstroImageDto? ImageByFile(string? filePath, string? checksum) => (Read<List<AstroImageDto>>(store, astroImages) ?? []).FirstOrDefault(i =>
            (!string.IsNullOrEmpty(filePath) && Path.Combine(i.FilePath, i.FileName) == filePath) || (!string.IsNullOrEmpty(checksum) && i.Checksum == checksum));
        app.MapGet($"/{astroImages}/check-import", (string? filePath, string? checksum) => ImageByFile(filePath, checksum) is not null);
        app.MapGet($"/{astroImages}/file", (string? filePath, string? checksum) =>
            ImageByFile(filePath, checksum) is { } image ? Results.Json(image) : Results.NotFound());
        app.MapGet($"/{astroImages}/target/{{targetId:guid}}", (Guid targetId) =>
            (Read<List<AstroImageDto>>(store, astroImages) ?? []).Where(i => i.ScheduledTargetId == targetId));

        app.MapPut("/api/layout-defaults/global", (GlobalPageDefaultViewDto view) =>
            Results.Json(Keep(store, $"api/layout-defaults/global/{view.PageId}/{view.DeviceType}", view)));

        // The captures dialog's actions change the kept frame and answer it: a manual accept or
        // reject (with its grade band), an assignment to a kept target's goal (or panel goal), the
        // sent metrics, a local calibration (the frame points at the calibrated file; its original
        // and the calibration are kept as the frame's variant, which both variant routes answer);
        // a regrade grades the frames of its scope with 009's grading against the kept criteria set.
        CapturedImageCalibrationVariantInfoDto Variant(Guid id) =>
            Read<CapturedImageCalibrationVariantInfoDto>(store, $"{captured}/{id}/calibration-variant") ?? new CapturedImageCalibrationVariantInfoDto { CapturedImageId = id };
        app.MapPut("/api/scheduler/captured-images/{id:guid}/manual-override", (Guid id, ManualGradeOverride request) => ChangeFrame(id, frame =>
        {
            (frame.IsAccepted, frame.GradeBand, frame.IsGradeManuallyOverridden, frame.UpdatedAt) = (request.IsAccepted, request.GradeBand ?? frame.GradeBand, true, DateTime.UtcNow);
            return null;
        }));
        app.MapGet("/api/scheduler/imaging-goals/target/{targetId:guid}", (Guid targetId) =>
            store.Get($"{targets}/{targetId}") is { } target ? Results.Json(target["imagingGoals"] ?? new JsonArray()) : Results.NotFound());
        app.MapPost("/api/scheduler/captured-images/{id:guid}/assign-goal/{goalId:guid}", (Guid id, Guid goalId) =>
        {
            var owner = (store.Get(targets) as JsonArray ?? []).OfType<JsonObject>()
                .SelectMany(t => Goals(t).Where(g => Read<Guid?>(g.Goal, "id") == goalId).Select(g => (TargetId: Read<Guid>(t, "id"), g.Panel))).ToList();
            return owner.Count == 0 ? Results.NotFound() : ChangeFrame(id, frame =>
            {
                (frame.ImagingGoalId, frame.ScheduledTargetId, frame.UpdatedAt) = (goalId, owner[0].TargetId, DateTime.UtcNow);
                (frame.PanelImagingGoalId, frame.PanelNumber) = owner[0].Panel is { } panel ? (goalId, panel) : (frame.PanelImagingGoalId, frame.PanelNumber);
                return null;
            });
        });
        app.MapPost("/api/scheduler/captured-images/{id:guid}/recalculate-metrics", (Guid id, RecalculateCapturedImageMetricsRequestDto metrics) => ChangeFrame(id, frame =>
        {
            frame.FwhmArcsec = metrics.AverageFwhm?.ToString(CultureInfo.InvariantCulture) ?? frame.FwhmArcsec;
            (frame.HfdPixels, frame.StarCount, frame.Snr, frame.Eccentricity) = (metrics.HfdPixels ?? frame.HfdPixels, metrics.StarCount ?? frame.StarCount, metrics.Snr ?? frame.Snr, metrics.Eccentricity ?? frame.Eccentricity);
            (frame.MedianAdu, frame.BackgroundMean) = (metrics.MedianAdu ?? frame.MedianAdu, metrics.BackgroundMean ?? frame.BackgroundMean);
            frame.BackgroundNoise = metrics.BackgroundNoise?.ToString(CultureInfo.InvariantCulture) ?? frame.BackgroundNoise;
            (frame.AltitudeDegrees, frame.Airmass, frame.UpdatedAt) = (metrics.AltitudeDegrees ?? frame.AltitudeDegrees, metrics.Airmass ?? frame.Airmass, metrics.AnalyzedAtUtc ?? DateTime.UtcNow);
            return null;
        }));
        app.MapPost("/api/scheduler/captured-images/{id:guid}/apply-local-calibration", (Guid id, ApplyLocalCapturedImageCalibrationRequestDto request) => ChangeFrame(id, frame =>
        {
            (frame.FilePath, frame.FileName, frame.UpdatedAt) = (request.CurrentFilePath, request.CurrentFileName ?? Path.GetFileName(request.CurrentFilePath), DateTime.UtcNow);
            (frame.ThumbnailBase64, frame.MicroThumbnailBase64) = (request.ThumbnailBase64 ?? frame.ThumbnailBase64, request.MicroThumbnailBase64 ?? frame.MicroThumbnailBase64);
            var variant = new CapturedImageCalibrationVariantInfoDto
            {
                CapturedImageId = id, IsCalibratedVariantPreferred = true, HasOriginalVariant = request.KeepOriginalVariant,
                OriginalVariantIsLocalFile = request.KeepOriginalVariant && !string.IsNullOrEmpty(request.OriginalFilePath),
                OriginalFilePath = request.OriginalFilePath, OriginalFileName = request.OriginalFileName, CalibrationSummaryJson = request.CalibrationSummaryJson,
                CalibrationAppliedAtUtc = DateTime.UtcNow
            };
            Keep(store, $"{captured}/{id}/calibration-variant", variant);
            return variant;
        }));
        app.MapGet("/api/scheduler/captured-images/{id:guid}/calibration-variant", (Guid id) =>
            store.Get($"{captured}/{id}") is null ? Results.NotFound() : Results.Json(Variant(id)));
        app.MapPost("/api/scheduler/captured-images/calibration-variants", (List<Guid> ids) => ids.Select(Variant).ToList());
        app.MapGet("/api/scheduler/captured-images/{id:guid}/thumbnail", (Guid id) =>
            Read<CapturedImageDto>(store, $"{captured}/{id}") is { } frame ? Results.Json(frame.ThumbnailBase64) : Results.NotFound());

        // A regrade's scope is its target, else the kept targets (active ones, or all not archived)
        // of the licence's equipment; manual grades are kept unless asked for, and at most
        // MaxImages frames are graded. The criteria set is the one asked for, else the default.
        app.MapPost("/api/scheduler/captured-images/regrade", (RegradeCapturedImagesRequestDto request) =>
        {
            var sets = Read<List<ImageGradingCriteriaSetDto>>(store, "api/imagegradingcriteriasets") ?? [];
            var set = sets.FirstOrDefault(s => s.Id == request.GradingCriteriaSetId) ?? sets.FirstOrDefault(s => s.IsDefault);
            var profile = AstroManagerImageGrading.ParseProfile(set?.AutoScoreProfileJson);
            var thresholds = set is null ? new ImageGradeThresholds()
                : new ImageGradeThresholds { AMinScore = set.MinScoreForA, BMinScore = set.MinScoreForB, CMinScore = set.MinScoreForC, DMinScore = set.MinScoreForD };
            var equipmentId = Read<ClientLicenseDto>(store, $"api/ClientLicense/{request.ClientLicenseId}")?.EquipmentId;
            var scope = (store.Get(targets)?.Deserialize<List<ScheduledTargetDto>>(WebEnumNames) ?? []).Where(t => request.TargetId != Guid.Empty ? t.Id == request.TargetId
                : (request.OnlyActiveTargets ? t.Status == ScheduledTargetStatus.Active : t.Status != ScheduledTargetStatus.Archived) && (equipmentId is null || t.EquipmentId == equipmentId));
            var (processed, graded, completed, reactivated) = (0, 0, 0, 0);
            foreach (var target in scope)
            {
                var frames = TargetFrames(target.Id);
                var baselines = AstroManagerImageGrading.BuildMedianBaselines(frames.Select(f => GradingMetrics(f, target)));
                processed += frames.Count;
                foreach (var frame in frames.Where(f => request.IncludeManualOverrides || !f.IsGradeManuallyOverridden).Take(request.MaxImages > 0 ? request.MaxImages - graded : int.MaxValue))
                {
                    var grade = AstroManagerImageGrading.Evaluate(GradingMetrics(frame, target), profile, thresholds, baselines: baselines);
                    (frame.GradeScore, frame.GradeBand, frame.IsAccepted, frame.RejectionReason) = (grade.Score, grade.Band, grade.IsAccepted, grade.RejectionReason);
                    (frame.GradedAt, frame.GradingCriteriaSetId, frame.IsGradeManuallyOverridden) = (DateTime.UtcNow, set?.Id ?? Guid.Empty, false);
                    Keep(store, $"{captured}/{frame.Id}", frame);
                    graded++;
                }

                // A target whose goals the recount finds all complete is Completed; a Completed one
                // short of them is Active again.
                if (request.RecalculateGoalProgress && RecalculateGoalProgress(target.Id) is { } counted
                    && Read<double>(counted, "completionPercentage") >= 100 != (target.Status == ScheduledTargetStatus.Completed))
                {
                    var done = target.Status != ScheduledTargetStatus.Completed;
                    store.Put($"{targets}/{target.Id}", new JsonObject { ["status"] = (int)(done ? ScheduledTargetStatus.Completed : ScheduledTargetStatus.Active) }, merge: true);
                    (completed, reactivated) = done ? (completed + 1, reactivated) : (completed, reactivated + 1);
                }
            }

            return new RegradeCapturedImagesResultDto
            {
                Processed = processed.ToString(CultureInfo.InvariantCulture), Updated = graded.ToString(CultureInfo.InvariantCulture),
                AutoCompletedTargets = completed, ReactivatedTargets = reactivated
            };
        });

        // Community follows, partner search, trust by user, groups (circles) with their members,
        // roles and chats, join codes and the Telescopius import, computed from the kept follows,
        // targets, groups and lists as the signed-in user sees them.
        const string follows = $"{community}/follows", circles = $"{community}/collaboration/circles";
        app.MapPut($"/{community}/{{id:guid}}/collaboration-search-status", (HttpContext context, Guid id, bool isOpen) =>
        {
            if (Target(id) is not { } target)
            {
                return Results.NotFound();
            }

            (target.CollaborationMode, target.HasOpenCollaborationProject) = (isOpen ? CommunityTargetCollaborationMode.LookingForCollaborators : CommunityTargetCollaborationMode.Solo, isOpen);
            target.IsOwnedByCurrentUser = target.OwnerUserId == SignedInUserId(context);
            store.Put($"{community}/public/{id}", new JsonObject { ["collaborationMode"] = (int)target.CollaborationMode, ["hasOpenCollaborationProject"] = isOpen }, merge: true);
            return Results.Json(target);
        });
        app.MapPost($"/{community}/users/{{name}}/follow-toggle", (HttpContext context, string name) =>
        {
            if (Read<CommunityPublicUserProfileDto>(store, $"{community}/users/{name}") is not { } profile)
            {
                return Results.NotFound();
            }

            var viewer = Viewer(context);
            var kept = Read<List<Follow>>(store, follows) ?? [];
            profile.IsFollowedByCurrentUser = kept.RemoveAll(f => f.Follower.UserId == viewer.Id && f.Followed.UserId == profile.UserId) == 0;
            if (profile.IsFollowedByCurrentUser)
            {
                kept.Add(new Follow(new CommunityPublicUserLookupDto { UserId = viewer.Id, UserName = viewer.UserName ?? string.Empty, PublicLabel = viewer.Name ?? string.Empty },
                    new CommunityPublicUserLookupDto { UserId = profile.UserId, UserName = profile.UserName, PublicLabel = profile.PublicLabel, ProfileImageUrl = profile.ProfileImageUrl }));
            }

            profile.FollowerCount = Math.Max(0, profile.FollowerCount + (profile.IsFollowedByCurrentUser ? 1 : -1));
            Keep(store, follows, kept);
            Keep(store, $"{community}/users/{name}", profile);
            return Results.Json(profile);
        });
        app.MapGet($"/{community}/users/{{name}}/followers", (string name, int? take) => (Read<List<Follow>>(store, follows) ?? [])
            .Where(f => string.Equals(f.Followed.UserName, name, StringComparison.OrdinalIgnoreCase)).Select(f => f.Follower).Take(take ?? 100));
        app.MapGet($"/{community}/users/{{name}}/following", (string name, int? take) => (Read<List<Follow>>(store, follows) ?? [])
            .Where(f => string.Equals(f.Follower.UserName, name, StringComparison.OrdinalIgnoreCase)).Select(f => f.Followed).Take(take ?? 100));
        app.MapPost($"/{community}/collaboration/trusted-collaborators/users/{{userId:guid}}", (Guid userId) =>
        {
            var other = Read<CommunityTargetCollaborationHubDto>(store, hub)?.OtherCollaborators.FirstOrDefault(c => c.UserId == userId);
            var user = Users().FirstOrDefault(u => u.UserId == userId);
            return other is null && user is null ? Results.NotFound() : Trust(new CommunityTargetTrustedCollaboratorDto
            {
                UserId = userId, UserName = other?.UserName ?? user?.UserName, UserDisplayName = other?.UserDisplayName ?? user?.PublicLabel,
                AddedFromCommunityTargetId = other?.LastCommunityTargetId, AddedFromCommunityTargetName = other?.LastCommunityTargetName, CreatedAt = DateTime.UtcNow
            });
        });

        // A group as the signed-in user sees it: its owner is an active admin member; admins manage
        // and invite, the owner changes roles, a member answers their invite or leaves.
        CommunityTargetCollaborationCircleDto Circle(CommunityTargetCollaborationCircleDto circle, Guid viewer)
        {
            if (circle.Members.All(m => m.UserId != circle.OwnerUserId))
            {
                circle.Members.Insert(0, new CommunityTargetCollaborationCircleMemberDto
                {
                    CircleId = circle.Id, UserId = circle.OwnerUserId, UserName = circle.OwnerUserName, UserDisplayName = circle.OwnerDisplayName,
                    Role = CommunityTargetCollaborationCircleRole.Admin, Status = CommunityTargetCollaborationCircleMembershipStatus.Active, CreatedAt = circle.CreatedAt
                });
            }

            var me = circle.Members.FirstOrDefault(m => m.UserId == viewer);
            var admin = me is { Role: CommunityTargetCollaborationCircleRole.Admin, Status: CommunityTargetCollaborationCircleMembershipStatus.Active };
            (circle.IsOwnedByCurrentUser, circle.CurrentUserStatus, circle.CurrentUserRole) = (circle.OwnerUserId == viewer, me?.Status, me?.Role);
            (circle.CurrentUserCanManageMembers, circle.CurrentUserCanInviteMembers, circle.CurrentUserCanManageRoles) = (admin, admin, circle.IsOwnedByCurrentUser);
            circle.ActiveMemberCount = circle.Members.Count(m => m.Status == CommunityTargetCollaborationCircleMembershipStatus.Active);
            foreach (var member in circle.Members)
            {
                (member.IsOwner, member.IsAdmin, member.IsCurrentUser) = (member.UserId == circle.OwnerUserId, member.Role == CommunityTargetCollaborationCircleRole.Admin, member.UserId == viewer);
                member.CanManage = member.CanRemove = admin && !member.IsOwner && !member.IsCurrentUser;
                (member.CanChangeRole, member.CanRespond) = (circle.IsOwnedByCurrentUser && !member.IsOwner, member.IsCurrentUser && member.Status == CommunityTargetCollaborationCircleMembershipStatus.Pending);
                member.CanLeave = member.IsCurrentUser && !member.IsOwner && member.Status == CommunityTargetCollaborationCircleMembershipStatus.Active;
            }

            return circle;
        }
        IResult ChangeCircle(Guid circleId, HttpContext context, Func<CommunityTargetCollaborationCircleDto, (Guid Id, string? UserName, string? Name), object?> change)
        {
            var viewer = Viewer(context);
            if (Read<CommunityTargetCollaborationCircleDto>(store, $"{circles}/{circleId}") is not { } circle || change(Circle(circle, viewer.Id), viewer) is not { } answer)
            {
                return Results.NotFound();
            }

            Keep(store, $"{circles}/{circleId}", Circle(circle, viewer.Id));
            return Results.Json(answer);
        }
        // An active member stays as they are; anyone else (invited, declined, removed, left) gets a new membership of the status given.
        CommunityTargetCollaborationCircleMemberDto Join(CommunityTargetCollaborationCircleDto circle, (Guid Id, string? UserName, string? Name) user, string? invitedBy,
            CommunityTargetCollaborationCircleMembershipStatus status)
        {
            if (circle.Members.FirstOrDefault(m => m.UserId == user.Id && m.Status == CommunityTargetCollaborationCircleMembershipStatus.Active) is { } active)
            {
                return active;
            }

            var member = new CommunityTargetCollaborationCircleMemberDto
            {
                CircleId = circle.Id, UserId = user.Id, UserName = user.UserName, UserDisplayName = user.Name, InvitedByDisplayName = invitedBy, Status = status, CreatedAt = DateTime.UtcNow
            };
            circle.Members.RemoveAll(m => m.UserId == user.Id);
            circle.Members.Add(member);
            return member;
        }

        app.MapGet($"/{hub}", (HttpContext context) =>
        {
            var viewer = SignedInUserId(context);
            var answer = Read<CommunityTargetCollaborationHubDto>(store, hub) ?? new CommunityTargetCollaborationHubDto();
            var kept = (Read<List<CommunityTargetCollaborationCircleDto>>(store, circles) ?? []).Select(c => Circle(c, viewer)).ToList();
            answer.OwnedCircles = kept.Where(c => c.IsOwnedByCurrentUser).ToList();
            answer.MemberCircles = kept.Where(c => !c.IsOwnedByCurrentUser && c.CurrentUserStatus == CommunityTargetCollaborationCircleMembershipStatus.Active).ToList();
            answer.PendingInvites = kept.Where(c => c.CurrentUserStatus == CommunityTargetCollaborationCircleMembershipStatus.Pending).ToList();
            answer.CircleChats = answer.OwnedCircles.Concat(answer.MemberCircles)
                .Select(c => JsonSerializer.SerializeToNode(Chat(c.Id, viewer, CommunityGroupChatKind.Circle), Web)!.Deserialize<CommunityGroupChatSummaryDto>(Web)!).ToList();
            answer.OtherCollaborators.RemoveAll(c => answer.TrustedCollaborators.Any(t => t.UserId == c.UserId));
            return answer;
        });
        app.MapPost($"/{circles}", (HttpContext context, CommunityTargetCollaborationCircleUpsertDto request) =>
        {
            var viewer = Viewer(context);
            var circle = Circle(new CommunityTargetCollaborationCircleDto
            {
                Id = Guid.NewGuid(), OwnerUserId = viewer.Id, OwnerUserName = viewer.UserName, OwnerDisplayName = viewer.Name, Name = request.Name, Description = request.Description,
                InviteCode = Guid.NewGuid().ToString("N")[..12], CreatedAt = DateTime.UtcNow
            }, viewer.Id);
            store.Post(circles, JsonSerializer.SerializeToNode(circle, Web)!);
            return circle;
        });
        app.MapPost($"/{circles}/{{circleId:guid}}/members", (HttpContext context, Guid circleId, CommunityTargetCollaborationCircleInviteDto request) =>
            Users().FirstOrDefault(u => string.Equals(u.UserName, request.UserName, StringComparison.OrdinalIgnoreCase)) is not { } user
                ? Results.BadRequest($"No public user @{request.UserName}.")
                : ChangeCircle(circleId, context, (circle, viewer) =>
                    Join(circle, (user.UserId, user.UserName, user.PublicLabel), viewer.Name ?? viewer.UserName, CommunityTargetCollaborationCircleMembershipStatus.Pending)));
        app.MapPut($"/{circles}/{{circleId:guid}}/members/me", (HttpContext context, Guid circleId, CommunityTargetCollaborationCircleDecisionDto request) =>
            ChangeCircle(circleId, context, (circle, viewer) =>
            {
                var me = circle.Members.FirstOrDefault(m => m.UserId == viewer.Id);
                if (me is not null)
                {
                    (me.Status, me.UpdatedAt) = (request.Status, DateTime.UtcNow);
                }

                return me;
            }));
        app.MapPut($"/{circles}/{{circleId:guid}}/members/{{userId:guid}}/role", (HttpContext context, Guid circleId, Guid userId, CommunityTargetCollaborationCircleMemberRoleUpdateDto request) =>
            ChangeCircle(circleId, context, (circle, _) =>
            {
                var member = circle.Members.FirstOrDefault(m => m.UserId == userId);
                if (member is not null)
                {
                    (member.Role, member.UpdatedAt) = (request.Role, DateTime.UtcNow);
                }

                return member;
            }));
        app.MapDelete($"/{circles}/{{circleId:guid}}/members/{{userId:guid}}", (HttpContext context, Guid circleId, Guid userId) =>
            ChangeCircle(circleId, context, (circle, _) => circle.Members.RemoveAll(m => m.UserId == userId) > 0 ? circle : null));
        app.MapPost($"/{circles}/join/{{code}}", (HttpContext context, string code) =>
            (Read<List<CommunityTargetCollaborationCircleDto>>(store, circles) ?? []).FirstOrDefault(c => string.Equals(c.InviteCode, code, StringComparison.OrdinalIgnoreCase)) is { } found
                ? ChangeCircle(found.Id, context, (circle, viewer) =>
                {
                    Join(circle, viewer, null, CommunityTargetCollaborationCircleMembershipStatus.Active);
                    return circle;
                })
                : Results.NotFound());
        app.MapPost($"/{community}/collaboration/projects/join/{{code}}", (HttpContext context, string code) =>
            Answer(Find(p => string.Equals(p.InviteCode, code, StringComparison.OrdinalIgnoreCase)), context, (project, viewer) =>
            {
                if (project.ContributionSummary.All(c => c.UserId != viewer.Id))
                {
                    project.ContributionSummary.Add(Member(viewer.Id, viewer.UserName, viewer.Name));
                }

                return null;
            }));
        app.MapGet($"/{circles}/{{circleId:guid}}/chat", (HttpContext context, Guid circleId) => Chat(circleId, SignedInUserId(context), CommunityGroupChatKind.Circle));
        app.MapPost($"/{circles}/{{circleId:guid}}/chat/messages", (HttpContext context, Guid circleId, CommunityGroupChatSendDto request) =>
            Say(context, circleId, CommunityGroupChatKind.Circle, request.Body));
        app.MapPut($"/{circles}/{{circleId:guid}}/chat/read", (HttpContext context, Guid circleId) => MarkRead(context, circleId, CommunityGroupChatKind.Circle));

        // The Telescopius import: the preview answers the CSV's rows; the import adds each row with
        // coordinates to the chosen list (or a new one), as the catalogue object its name or an
        // alternative name matches where there is one, or as scheduled targets when asked to.
        app.MapPost("/api/TargetListItem/import/telescopius/preview", (TelescopiusImportRequestDto request) => TelescopiusRows(request.CsvContent));
        app.MapPost("/api/TargetListItem/import/telescopius", (HttpContext context, TelescopiusImportRequestDto request) =>
        {
            var rows = TelescopiusRows(request.CsvContent);
            var failed = rows.Where(r => r.RightAscensionDecimal is null || r.DeclinationDecimal is null).ToList();
            var catalogue = (store.Get(Catalogue) as JsonArray ?? []).OfType<JsonObject>().Select(ToDto).ToList();
            var list = request.TargetListId is { } listId ? Read<TargetListDto>(store, $"api/targetlist/{listId}") : null;
            if (list is null && !request.ImportAsActiveTargets)
            {
                list = new TargetListDto { Id = Guid.NewGuid(), UserId = SignedInUserId(context), Name = request.NewTargetListName?.Trim() ?? string.Empty, CreatedAt = DateTime.UtcNow };
                store.Post("api/targetlist", JsonSerializer.SerializeToNode(list, Web)!);
            }

            var items = rows.Except(failed).Select(row =>
            {
                var dso = catalogue.FirstOrDefault(d => $"{row.CatalogueEntry},{row.AlternativeEntries}".Split(',')
                    .Any(n => string.Equals(n.Replace(" ", string.Empty), d.Identifier.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase)));
                var item = ListItems(new ListItemRequest(dso?.Id, row.CatalogueEntry, row.RightAscensionDecimal!.Value * 15, row.DeclinationDecimal!.Value,
                    [list?.Id ?? Guid.Empty], request.DefaultPriority, row.Notes, row.FamiliarName))![0];
                (item.ObjectType, item.MagnitudeV, item.SizeMaxArcmin, item.PA) = (item.ObjectType ?? row.ObjectType, item.MagnitudeV ?? row.Magnitude, item.SizeMaxArcmin ?? row.SizeArcmin, item.PA ?? row.PositionAngle);
                return item;
            }).ToList();
            foreach (var item in request.ImportAsActiveTargets ? items : [])
            {
                store.Post("api/scheduler/targets", FillGoals(store, JsonSerializer.SerializeToNode(new ScheduledTargetDto
                {
                    Id = Guid.NewGuid(), Name = item.Name, Description = item.Description, RightAscension = item.RightAscension, Declination = item.Declination, ObjectType = item.ObjectType,
                    MagnitudeV = item.MagnitudeV, PA = item.PA, ObservatoryId = request.ObservatoryId ?? Guid.Empty, EquipmentId = request.EquipmentId ?? Guid.Empty,
                    Priority = item.Priority, RepeatCount = 1, Notes = item.Notes, CreatedAt = DateTime.UtcNow
                }, Web)!.AsObject()));
            }

            if (list is not null)
            {
                store.Post("api/targetlistitem", JsonSerializer.SerializeToNode(items, Web)!);
            }

            return new TelescopiusImportResponseDto
            {
                Success = true, ImportedCount = items.Count, FailedCount = failed.Count, MatchedCount = items.Count(i => i.DeepSkyObject is not null),
                TargetListId = list?.Id ?? Guid.Empty, TargetListName = list?.Name ?? string.Empty, FailedItems = failed.Select(r => r.CatalogueEntry).ToList()
            };
        });

        // A pending command cancelled is kept as Cancelled with its completion time; a client's
        // status is its kept one; an observation note is stamped when made and when updated.
        app.MapPost("/api/client/commands/{id:guid}/cancel", (Guid id) =>
        {
            if (Read<RemoteCommandDto>(store, $"{commands}/{id}") is not { } command)
            {
                return Results.NotFound();
            }

            if (command.Status == RemoteCommandStatus.Pending)
            {
                (command.Status, command.CompletedAt) = (RemoteCommandStatus.Cancelled, DateTime.UtcNow);
                Keep(store, $"{commands}/{id}", command);
            }

            return Results.Json(command);
        });
        app.MapGet("/api/client/commands/{clientLicenseId:guid}/status", (Guid clientLicenseId) =>
            ClientStatus(clientLicenseId) is { } status ? Results.Json(status) : Results.NotFound());
        app.MapPost("/api/observationnotes", (JsonObject note) =>
        {
            var now = DateTime.UtcNow;
            (note["createdAt"], note["updatedAt"]) = (now, now);
            return Results.Json(store.Post("api/observationnotes", note), statusCode: StatusCodes.Status201Created);
        });
        app.MapPut("/api/observationnotes/{id:guid}", (Guid id, JsonObject note) =>
        {
            note["updatedAt"] = DateTime.UtcNow;
            return Results.Json(ApiEndpoints.Update(store, $"api/observationnotes/{id}", note));
        });
    }

    /// <summary>A frame's masters chosen by hand (an override), kept under the frame's id.</summary>
    private sealed record CalibrationOverride(Guid Id, Guid? DarkAssetId, Guid? FlatAssetId);

    /// <summary>
    /// The cloud storage routes of the cloud service panel. An uploaded calibration master is kept
    /// as a file of the stand-in and as a library asset read from its header (the project's own
    /// FITS/XISF header reading). A frame's match is the one chosen by hand, else the newest enabled
    /// master dark of its exposure and master flat of its filter in date when it was taken. The
    /// usage (limit and paid access from the billing answer), the storage per target and goal and
    /// the exports (a zip listing the chosen frames, kept as a file) are computed from the kept
    /// documents.
    /// </summary>
    private static void MapCloudStorage(WebApplication app, DocumentStore store, ApiRules rules)
    {
        const string cloud = "api/cloud-storage", captured = "api/scheduler/captured-images";
        const string assets = $"{cloud}/calibration-assets", sessions = $"{cloud}/upload-sessions", exports = $"{cloud}/exports", overrides = $"{cloud}/calibration-overrides";
        var files = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "stub-cloud-storage")).FullName;
        string FileOf(Guid objectId, string name) => Path.Combine(files, objectId.ToString("N") + Path.GetExtension(name));
        var headers = new FitsMetadataService(new FitsService(app.Services.GetRequiredService<ILogger<FitsService>>()),
            app.Services.GetRequiredService<ILogger<FitsMetadataService>>());
        List<T> All<T>(string route) => store.Get(route)?.Deserialize<List<T>>(WebEnumNames) ?? [];
        T? One<T>(string route) => store.Get(route) is { } node ? node.Deserialize<T>(WebEnumNames) : default;

        List<CapturedImageCalibrationMatchDto> Matches()
        {
            var masters = All<CalibrationLibraryAssetDto>(assets).Where(a => a.IsEnabled).ToList();
            var chosen = All<CalibrationOverride>(overrides);
            return All<CapturedImageDto>(captured).Select(frame =>
            {
                CalibrationLibraryAssetDto? Best(CloudCaptureFrameTypeDto kind, Func<CalibrationLibraryAssetDto, bool> fits) => masters
                    .Where(a => a.FrameType == kind && fits(a) && (a.EffectiveFromUtc ?? DateTime.MinValue) <= frame.CapturedAt && frame.CapturedAt <= (a.EffectiveToUtc ?? DateTime.MaxValue))
                    .MaxBy(a => a.CreatedUtc);
                var kept = chosen.FirstOrDefault(o => o.Id == frame.Id);
                var dark = kept is null ? Best(CloudCaptureFrameTypeDto.MasterDark, a => Math.Abs((a.ExposureTimeSeconds ?? -1) - frame.ExposureTimeSeconds) < 0.5) : masters.FirstOrDefault(a => a.Id == kept.DarkAssetId);
                var flat = kept is null ? Best(CloudCaptureFrameTypeDto.MasterFlat, a => string.Equals(a.FilterName, FilterOf(frame), StringComparison.OrdinalIgnoreCase)) : masters.FirstOrDefault(a => a.Id == kept.FlatAssetId);
                return new CapturedImageCalibrationMatchDto
                {
                    CapturedImageId = frame.Id, ScheduledTargetId = frame.ScheduledTargetId, TargetName = frame.TargetName, FileName = frame.FileName,
                    FilterName = FilterOf(frame), ExposureTimeSeconds = frame.ExposureTimeSeconds, CapturedAt = frame.CapturedAt,
                    DarkAssetId = dark?.Id, DarkAssetName = dark?.DisplayName, FlatAssetId = flat?.Id, FlatAssetName = flat?.DisplayName, IsManualOverride = kept is not null
                };
            }).ToList();
        }

        HashSet<Guid> Calibrated() => Matches().Where(m => m.DarkAssetId is not null || m.FlatAssetId is not null).Select(m => m.CapturedImageId).ToHashSet();

        List<CapturedImageDto> Frames(Guid targetId, Guid? goalId, bool acceptedOnly, int? minimumGrade, DateTime? after, DateTime? before) =>
            All<CapturedImageDto>(captured).Where(f => f.ScheduledTargetId == targetId && (goalId is null || f.ImagingGoalId == goalId) && (!acceptedOnly || f.IsAccepted)
                && (minimumGrade is null || f.GradeScore >= minimumGrade) && (after is null || f.CapturedAt >= after) && (before is null || f.CapturedAt < before)).ToList();

        app.MapGet($"/{cloud}/usage", () =>
        {
            var subscription = ApiEndpoints.Billing(rules, "api/subscription")?.Deserialize<UserSubscriptionDto>(WebEnumNames);
            var (calibration, derived) = (All<CalibrationLibraryAssetDto>(assets), All<CloudExportArchiveDto>(exports));
            var (limit, total) = (subscription?.CloudStorageLimitBytes, calibration.Sum(a => a.ByteSize) + derived.Sum(e => e.ByteSize));
            var uploads = All<CloudUploadSessionDto>(sessions);
            return new CloudStorageUsageDto
            {
                HasPaidCloudAccess = subscription is { IsActive: true } or { HasCloudStorageSubscription: true },
                ConfiguredLimitBytes = limit, RemainingBytes = limit - total, IsOverLimit = total > limit, CanUpload = !(total > limit),
                TotalReadyBytes = total, CalibrationReadyBytes = calibration.Sum(a => a.ByteSize), DerivedReadyBytes = derived.Sum(e => e.ByteSize),
                ReadyObjectCount = calibration.Count + derived.Count, CalibrationReadyObjectCount = calibration.Count,
                PendingUploadSessionCount = uploads.Count(u => u.Status == "Pending"), VerifiedUploadSessionCount = uploads.Count(u => u.Status == "Verified"),
                GeneratedUtc = DateTime.UtcNow
            };
        });

        // A master upload: a session whose upload URL keeps the file here; its finalize reads the
        // file's header into a library asset (a calibration frame type is taken as its master).
        app.MapPost($"/{sessions}", (HttpRequest request, CreateCloudUploadSessionRequestDto create) =>
        {
            var (id, objectId) = (Guid.NewGuid(), Guid.NewGuid());
            var session = new CloudUploadSessionDto
            {
                Id = id, StorageObjectId = objectId, Status = "Pending", Bucket = "stub", ObjectKey = objectId.ToString("N"), LocalFileName = create.FileName,
                ContentType = create.ContentType, ExpectedSize = create.ExpectedSize, FinalizeToken = Guid.NewGuid().ToString("N"),
                UploadUrl = $"{request.Scheme}://{request.Host}/stub/cloud-objects/{id}", CreatedUtc = DateTime.UtcNow, PresignedUrlExpiresUtc = DateTime.UtcNow.AddHours(1)
            };
            Keep(store, $"{sessions}/{id}", session);
            return session;
        });
        app.MapPut("/stub/cloud-objects/{id:guid}", async (Guid id, HttpContext context) =>
        {
            if (One<CloudUploadSessionDto>($"{sessions}/{id}") is not { } session)
            {
                return Results.NotFound();
            }

            context.Features.Get<IHttpMaxRequestBodySizeFeature>()!.MaxRequestBodySize = null;
            await using var file = File.Create(FileOf(session.StorageObjectId, session.LocalFileName));
            await context.Request.Body.CopyToAsync(file);
            return Results.Ok();
        });
        app.MapPost($"/{sessions}/{{id:guid}}/finalize", async (Guid id, FinalizeCloudUploadSessionRequestDto finalize) =>
        {
            var session = One<CloudUploadSessionDto>($"{sessions}/{id}");
            var path = session is null ? null : FileOf(session.StorageObjectId, session.LocalFileName);
            if (session is null || finalize.FinalizeToken != session.FinalizeToken || !File.Exists(path))
            {
                return Results.NotFound();
            }

            var header = await headers.ReadEmbeddedHeadersAsync(path);
            var metadata = finalize.CaptureMetadata ?? new CloudCaptureMetadataDto();
            var asset = new CalibrationLibraryAssetDto
            {
                Id = Guid.NewGuid(), AstroImageId = Guid.NewGuid(), StorageObjectId = session.StorageObjectId, EquipmentId = metadata.EquipmentId,
                DisplayName = session.LocalFileName, IsMaster = true, IsEnabled = true,
                FrameType = LocalCalibrationService.ParseFrameType(LocalCalibrationService.GetText(header, "IMAGETYP", "FRAMETYP", "FRAME")) switch
                {
                    CloudCaptureFrameTypeDto.Bias => CloudCaptureFrameTypeDto.MasterBias,
                    CloudCaptureFrameTypeDto.Dark => CloudCaptureFrameTypeDto.MasterDark,
                    CloudCaptureFrameTypeDto.Flat => CloudCaptureFrameTypeDto.MasterFlat,
                    CloudCaptureFrameTypeDto.DarkFlat => CloudCaptureFrameTypeDto.MasterDarkFlat,
                    _ => metadata.FrameType
                },
                FilterName = metadata.FilterName ?? LocalCalibrationService.GetText(header, "FILTER", "FILTNAME"),
                CameraName = metadata.CameraName ?? LocalCalibrationService.GetText(header, "INSTRUME", "CAMERA"),
                TelescopeName = metadata.TelescopeName ?? LocalCalibrationService.GetText(header, "TELESCOP"),
                ExposureTimeSeconds = LocalCalibrationService.GetDouble(header, "EXPTIME", "EXPOSURE"),
                Gain = LocalCalibrationService.GetInt(header, "GAIN"),
                Offset = LocalCalibrationService.GetInt(header, "OFFSET"),
                Binning = LocalCalibrationService.GetInt(header, "XBINNING", "BINNING"),
                SensorTemperature = LocalCalibrationService.GetDouble(header, "CCD-TEMP", "SET-TEMP"),
                ImageWidth = LocalCalibrationService.GetInt(header, "NAXIS1"),
                ImageHeight = LocalCalibrationService.GetInt(header, "NAXIS2"),
                BitDepth = LocalCalibrationService.GetInt(header, "BITPIX") is { } bitpix ? Math.Abs(bitpix) : null,
                EffectiveFromUtc = finalize.EffectiveFromUtc, EffectiveToUtc = finalize.EffectiveToUtc,
                ByteSize = new FileInfo(path).Length, ContentType = session.ContentType ?? "application/fits", ObjectKey = session.ObjectKey, CreatedUtc = DateTime.UtcNow
            };
            Keep(store, $"{assets}/{asset.Id}", asset);
            (session.Status, session.VerifiedSize, session.AstroImageId, session.CompletedUtc) = ("Verified", asset.ByteSize, asset.AstroImageId, DateTime.UtcNow);
            return Results.Json(Keep(store, $"{sessions}/{id}", session));
        });
        app.MapPost($"/{sessions}/{{id:guid}}/abort", (Guid id) =>
        {
            if (One<CloudUploadSessionDto>($"{sessions}/{id}") is { } session)
            {
                File.Delete(FileOf(session.StorageObjectId, session.LocalFileName));
                store.Delete($"{sessions}/{id}");
            }

            return Results.NoContent();
        });

        // The library: its masters (enabled ones unless asked), a master's file, its state and metadata.
        app.MapGet($"/{assets}", (bool? mastersOnly, bool? enabledOnly) =>
            All<CalibrationLibraryAssetDto>(assets).Where(a => (mastersOnly != true || a.IsMaster) && (enabledOnly == false || a.IsEnabled)));
        app.MapGet($"/{assets}/{{id:guid}}/download", (Guid id) => One<CalibrationLibraryAssetDto>($"{assets}/{id}") is { } asset
            ? Results.File(FileOf(asset.StorageObjectId, asset.DisplayName), asset.ContentType, asset.DisplayName)
            : Results.NotFound());
        app.MapPut($"/{assets}/{{id:guid}}/enabled", (Guid id, SetCalibrationAssetEnabledRequestDto request) =>
            store.Get($"{assets}/{id}") is not null
                ? Results.Json(store.Put($"{assets}/{id}", new JsonObject { ["isEnabled"] = request.IsEnabled, ["updatedUtc"] = DateTime.UtcNow }, merge: true))
                : Results.NotFound());
        app.MapPut($"/{assets}/{{id:guid}}/metadata", (Guid id, UpdateCalibrationAssetMetadataRequestDto request) =>
        {
            var update = JsonSerializer.SerializeToNode(request, Web)!.AsObject();
            update["updatedUtc"] = DateTime.UtcNow;
            return store.Get($"{assets}/{id}") is not null ? Results.Json(store.Put($"{assets}/{id}", update, merge: true)) : Results.NotFound();
        });
        // Deleting a master or an export removes its kept file too.
        app.MapDelete($"/{cloud}/{{kind:regex(^(calibration-assets|exports)$)}}/{{id:guid}}", (string kind, Guid id) =>
        {
            var kept = store.Get($"{cloud}/{kind}/{id}");
            if (kept is null || !store.Delete($"{cloud}/{kind}/{id}"))
            {
                return Results.NotFound();
            }

            File.Delete(FileOf(Read<Guid?>(kept, "storageObjectId") ?? id, (string?)kept["displayName"] ?? (string?)kept["fileName"] ?? string.Empty));
            return Results.NoContent();
        });

        // Matching: the frames' matches, masters chosen by hand for a frame and a re-match of frames.
        app.MapGet($"/{cloud}/calibration-matches", (int? take, bool? manualOnly) =>
            Matches().Where(m => manualOnly != true || m.IsManualOverride).Take(take ?? 100));
        app.MapPut($"/{cloud}/captured-images/{{id:guid}}/calibration-match/override", (Guid id, OverrideCalibrationMatchRequestDto request) =>
        {
            Keep(store, $"{overrides}/{id}", new CalibrationOverride(id, request.DarkAssetId, request.FlatAssetId));
            return Matches().FirstOrDefault(m => m.CapturedImageId == id) is { } match ? Results.Json(match) : Results.NotFound();
        });
        app.MapPost($"/{cloud}/calibration-matches/rematch", (RequestCalibrationRematchBulkDto request) =>
        {
            // A re-match matches again: masters chosen by hand for these frames are dropped.
            request.CapturedImageIds.ForEach(id => store.Delete($"{overrides}/{id}"));
            var evaluated = Matches().Where(m => request.CapturedImageIds.Contains(m.CapturedImageId)).ToList();
            var matched = evaluated.Count(m => m.DarkAssetId is not null || m.FlatAssetId is not null);
            return new CloudCalibrationRematchBulkResultDto
            {
                RequestedCount = request.CapturedImageIds.Count, EvaluatedCount = evaluated.Count, MatchedCount = matched, SkippedCount = evaluated.Count - matched
            };
        });

        // Storage: the kept frames per scheduled target and imaging goal, and deleting a scope's exports.
        app.MapGet($"/{cloud}/storage-breakdown", () =>
        {
            var (calibrated, targets) = (Calibrated(), All<ScheduledTargetDto>("api/scheduler/targets"));
            return All<CapturedImageDto>(captured).Where(f => f.ScheduledTargetId is not null).GroupBy(f => f.ScheduledTargetId!.Value).Select(frames =>
            {
                var target = targets.FirstOrDefault(t => t.Id == frames.Key);
                return new CloudStorageTargetUsageDto
                {
                    ScheduledTargetId = frames.Key, ScheduledTargetName = target?.Name ?? frames.First().TargetName ?? string.Empty,
                    CaptureCount = frames.Count(), AcceptedCaptureCount = frames.Count(f => f.IsAccepted), CalibratedCaptureCount = frames.Count(f => calibrated.Contains(f.Id)),
                    UncalibratedCaptureCount = frames.Count(f => !calibrated.Contains(f.Id)), LastCapturedUtc = frames.Max(f => f.CapturedAt),
                    ImagingGoals = frames.GroupBy(f => f.ImagingGoalId).Select(goalFrames =>
                    {
                        var goal = target?.ImagingGoals.FirstOrDefault(g => g.Id == goalFrames.Key);
                        return new CloudStorageImagingGoalUsageDto
                        {
                            ImagingGoalId = goalFrames.Key, ImagingGoalLabel = goal is null ? string.Empty : $"{goal.FilterName ?? goal.Filter.ToString()} {goal.ExposureTimeSeconds} s",
                            FilterName = goal?.FilterName, CaptureCount = goalFrames.Count(), AcceptedCaptureCount = goalFrames.Count(f => f.IsAccepted),
                            CalibratedCaptureCount = goalFrames.Count(f => calibrated.Contains(f.Id)), UncalibratedCaptureCount = goalFrames.Count(f => !calibrated.Contains(f.Id)),
                            LastCapturedUtc = goalFrames.Max(f => f.CapturedAt)
                        };
                    }).ToList()
                };
            }).ToList();
        });
        app.MapPost($"/{cloud}/storage-scope/delete", (DeleteCloudStorageScopeRequestDto request) =>
        {
            var frames = Frames(request.ScheduledTargetId, request.ImagingGoalId, request.AcceptedOnly, request.MinimumGradeScore, request.CapturedAfterUtc, request.CapturedBeforeUtc);
            var deleted = request.DeleteExportArchives
                ? All<CloudExportArchiveDto>(exports).Where(e => e.ScheduledTargetId == request.ScheduledTargetId && (request.ImagingGoalId is null || e.ImagingGoalId == request.ImagingGoalId)).ToList()
                : [];
            foreach (var archive in deleted)
            {
                store.Delete($"{exports}/{archive.Id}");
                File.Delete(FileOf(archive.Id, archive.FileName));
            }

            return new CloudStorageScopeDeleteResultDto
            {
                ScheduledTargetId = request.ScheduledTargetId, ImagingGoalId = request.ImagingGoalId, AffectedCaptureCount = frames.Count,
                DeletedExportArchiveCount = deleted.Count, DeletedBytes = deleted.Sum(e => e.ByteSize), AcceptedOnly = request.AcceptedOnly,
                MinimumGradeScore = request.MinimumGradeScore, CapturedAfterUtc = request.CapturedAfterUtc, CapturedBeforeUtc = request.CapturedBeforeUtc
            };
        });

        // Exports: a requested export is made at once, as a zip listing the frames it takes.
        List<CapturedImageDto> ExportFrames(RequestCloudExportDto request)
        {
            var calibrated = Calibrated();
            return Frames(request.ScheduledTargetId, request.ImagingGoalId, request.AcceptedOnly, request.MinimumGradeScore, request.CapturedAfterUtc, request.CapturedBeforeUtc)
                .Where(f => request.CalibrationFilter == CloudCaptureCalibrationFilterDto.All || calibrated.Contains(f.Id) == (request.CalibrationFilter == CloudCaptureCalibrationFilterDto.CalibratedOnly))
                .ToList();
        }

        app.MapGet($"/{exports}", (int? take) => All<CloudExportArchiveDto>(exports).OrderByDescending(e => e.RequestedUtc).Take(take ?? 20));
        app.MapPost($"/{exports}/estimate", (RequestCloudExportDto request) => new CloudExportEstimateDto { CaptureCount = ExportFrames(request).Count });
        app.MapPost($"/{exports}", (RequestCloudExportDto request) =>
        {
            var frames = ExportFrames(request);
            var target = One<ScheduledTargetDto>($"api/scheduler/targets/{request.ScheduledTargetId}");
            var goal = target?.ImagingGoals.FirstOrDefault(g => g.Id == request.ImagingGoalId);
            var archive = new CloudExportArchiveDto
            {
                Id = Guid.NewGuid(), ScheduledTargetId = request.ScheduledTargetId, ScheduledTargetName = target?.Name, ImagingGoalId = request.ImagingGoalId,
                ImagingGoalLabel = goal?.FilterName ?? string.Empty, ArchiveFormat = request.ArchiveFormat, Status = "Completed", AcceptedOnly = request.AcceptedOnly,
                MinimumGradeScore = request.MinimumGradeScore, CapturedAfterUtc = request.CapturedAfterUtc, CapturedBeforeUtc = request.CapturedBeforeUtc,
                CaptureCount = frames.Count, FileName = $"{target?.Name ?? "export"}-{DateTime.UtcNow:yyyyMMdd-HHmmss}.zip", ContentType = "application/zip",
                RequestedUtc = DateTime.UtcNow, StartedUtc = DateTime.UtcNow, CompletedUtc = DateTime.UtcNow, ExpiresUtc = DateTime.UtcNow.AddDays(7)
            };
            using (var zip = ZipFile.Open(FileOf(archive.Id, archive.FileName), ZipArchiveMode.Create))
            using (var list = new StreamWriter(zip.CreateEntry("captures.txt").Open()))
            {
                frames.ForEach(f => list.WriteLine(f.FileName));
            }

            archive.ByteSize = new FileInfo(FileOf(archive.Id, archive.FileName)).Length;
            Keep(store, $"{exports}/{archive.Id}", archive);
            return new CloudJobEnqueueResultDto
            {
                JobId = Guid.NewGuid(), ExportArchiveId = archive.Id, JobType = "Export", Status = archive.Status, CreatedUtc = DateTime.UtcNow,
                Message = $"{archive.FileName}: {frames.Count} captures"
            };
        });
        app.MapGet($"/{exports}/{{id:guid}}/download", (Guid id) => One<CloudExportArchiveDto>($"{exports}/{id}") is { } archive
            ? Results.File(FileOf(archive.Id, archive.FileName), archive.ContentType, archive.FileName)
            : Results.NotFound());
    }

    /// <summary>The signed-in user's id (the token's sub); Guid.Empty when there is none.</summary>
    private static Guid SignedInUserId(HttpContext context) =>
        Guid.TryParse(context.User.FindFirst("sub")?.Value, out var id) ? id : Guid.Empty;

    /// <summary>Keeps the item as the document at the route, as the app's JSON names it, and answers the kept document.</summary>
    private static JsonNode Keep<T>(DocumentStore store, string route, T item) => store.Put(route, JsonSerializer.SerializeToNode(item, Web)!, merge: false);

    private static T? Read<T>(DocumentStore store, string route) => store.Get(route) is { } node ? node.Deserialize<T>(Web) : default;

    private static T? Read<T>(JsonNode document, string field) => document[field] is { } node ? node.Deserialize<T>(Web) : default;

    /// <summary>
    /// One entry for each filter the kept equipment names (its assigned filters, else its plain
    /// filter list), by name, with the kept profile for that name or an empty profile id.
    /// </summary>
    private static List<UserFilterMoonAvoidanceAssignmentDto> FilterAssignments(DocumentStore store)
    {
        static string Name(EquipmentFilterAssignmentDto f) => f.FilterDefinition?.Name ?? f.FilterName ?? f.StandardFilter?.ToString() ?? string.Empty;

        var kept = Read<List<FilterProfile>>(store, FilterProfiles) ?? [];
        var profiles = Read<List<MoonAvoidanceProfileDto>>(store, "api/moonavoidanceprofiles") ?? [];
        return (store.Get("api/equipments")?.Deserialize<List<EquipmentDto>>(WebEnumNames) ?? [])
            .SelectMany(e => e.AssignedFilters is { Count: > 0 } assigned ? assigned
                : (e.Filters ?? []).Select(f => new EquipmentFilterAssignmentDto { StandardFilter = f, FilterName = f.ToString() }))
            .DistinctBy(Name, StringComparer.OrdinalIgnoreCase)
            .Select(filter =>
            {
                var profile = profiles.FirstOrDefault(p => kept.Any(k => k.ProfileId == p.Id && string.Equals(k.FilterName, Name(filter), StringComparison.OrdinalIgnoreCase)));
                return new UserFilterMoonAvoidanceAssignmentDto
                {
                    FilterName = Name(filter),
                    StandardFilter = filter.StandardFilter,
                    FilterDefinitionId = filter.FilterDefinitionId,
                    FilterDefinition = filter.FilterDefinition,
                    MoonAvoidanceProfileId = profile?.Id ?? Guid.Empty,
                    MoonAvoidanceProfile = profile
                };
            }).ToList();
    }

    /// <summary>A catalogue object as the detail and search show it; its base type names its object type.</summary>
    private static DeepSkyObjectDto ToDto(JsonNode item)
    {
        var dso = item.Deserialize<DeepSkyObjectDto>(Web)!;
        dso.SimbadObjectType ??= new SimbadObjectTypeDto { BaseType = (string?)item["baseType"] ?? string.Empty };
        return dso;
    }

    /// <summary>
    /// The offline search's filters (catalogues, object types, constellations, the RA and Dec
    /// windows, magnitude, size and popularity) and the search text (spaces and case ignored), less
    /// the skipped objects.
    /// </summary>
    private static bool Matches(OfflineDeepSkyObject dso, DeepSkyObjectSearchFilterDto filter)
    {
        static string Squash(string? text) => (text ?? string.Empty).Replace(" ", string.Empty);
        static HashSet<string>? Set(List<string>? list) => list is { Count: > 0 } ? list.ToHashSet(StringComparer.OrdinalIgnoreCase) : null;

        (filter.RaRange, filter.DecRange) = (filter.RaRange ?? [0d, 24d], filter.DecRange ?? [-90d, 90d]);
        return Squash($"{dso.Identifier}{dso.CombinedSearchVector}").Contains(Squash(filter.SearchTerm), StringComparison.OrdinalIgnoreCase)
               && IndexedDbDsoService.MatchesNativeFastFilters(dso, filter, Set(filter.Catalogs), Set(filter.ObjectTypes), Set(filter.Constellations))
               && !filter.SkippedDsoIds.Contains(dso.Id);
    }

    /// <summary>A target's imaging goals, then its panels' goals with the panel's number.</summary>
    private static IEnumerable<(JsonObject Goal, int? Panel)> Goals(JsonNode target) =>
        (target["imagingGoals"] as JsonArray ?? []).OfType<JsonObject>().Select(g => (g, (int?)null))
        .Concat((target["panels"] as JsonArray ?? []).OfType<JsonObject>().SelectMany(p =>
            new[] { p["imagingGoals"], p["panelGoals"] }.OfType<JsonArray>().SelectMany(a => a).OfType<JsonObject>()
                .Select(g => (g, Read<int?>(p, "panelNumber")))));

    /// <summary>
    /// A target's goals as the backend keeps them: each without an id gets one, and one naming a kept
    /// exposure template carries it, with its filter, filter name, exposure time and goal time.
    /// </summary>
    private static JsonObject FillGoals(DocumentStore store, JsonObject target)
    {
        foreach (var (goal, _) in Goals(target))
        {
            if ((Read<Guid?>(goal, "id") ?? Guid.Empty) == Guid.Empty)
            {
                goal["id"] = Guid.NewGuid();
            }

            if (Read<Guid?>(goal, "exposureTemplateId") is { } templateId && templateId != Guid.Empty &&
                Read<ExposureTemplateDto>(store, $"api/scheduler/exposure-templates/{templateId}") is { } template)
            {
                var goalMinutes = (Read<int?>(goal, "goalExposureCount") ?? 0) * template.ExposureTimeSeconds / 60d;
                goal["exposureTemplate"] = JsonSerializer.SerializeToNode(template, Web);
                goal["filter"] = (int)template.Filter;
                goal["filterName"] = new[] { template.FilterName, template.EffectiveFilterName }.FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? template.Filter.ToString();
                goal["exposureTimeSeconds"] = template.ExposureTimeSeconds;
                (goal["goalTimeMinutes"], goal["goalTimeHours"]) = (goalMinutes, goalMinutes / 60d);
            }
        }

        return target;
    }

    /// <summary>A frame counts for a goal of its filter (the goal's filter name or standard filter) and exposure time.</summary>
    private static bool CountsFor(CapturedImageDto frame, ImagingGoalDto goal) =>
        Math.Abs(frame.ExposureTimeSeconds - goal.ExposureTimeSeconds) < 0.5 &&
        new[] { goal.FilterName, goal.Filter.ToString() }.Contains(FilterOf(frame), StringComparer.OrdinalIgnoreCase);

    /// <summary>A frame's filter as the summary and the goals name it.</summary>
    private static string FilterOf(CapturedImageDto frame) => string.IsNullOrEmpty(frame.FilterName) ? frame.Filter : frame.FilterName;

    private static double? Fwhm(CapturedImageDto frame) =>
        double.TryParse(frame.FwhmArcsec, NumberStyles.Float, CultureInfo.InvariantCulture, out var fwhm) ? fwhm : null;

    /// <summary>A kept queue item: the queue's item with the client whose queue holds it.</summary>
    private sealed class KeptQueueItem : ClientTargetQueueDto
    {
        public Guid ClientLicenseId { get; set; }
    }

    /// <summary>A kept night report: the report with the client whose night it is.</summary>
    private sealed class KeptNightReport : NightReportDto
    {
        public Guid ClientLicenseId { get; set; }
    }

    /// <summary>
    /// A plain one-page PDF (Helvetica, one line of text per line given), standing in for the
    /// backend's report renderer.
    /// </summary>
    private static byte[] PlainPdf(string text)
    {
        var lines = text.Split('\n').Select(l => $"({l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj T* ");
        var content = $"BT /F1 12 Tf 16 TL 50 800 Td {string.Concat(lines)}ET";
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
        ];
        var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
        var offsets = objects.Select((o, i) =>
        {
            var offset = pdf.Length;
            pdf.Append($"{i + 1} 0 obj\n{o}\nendobj\n");
            return offset;
        }).ToList();
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        // One byte a character: any character outside ASCII becomes '?', so the offsets hold.
        return System.Text.Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>The body of an AstroBin assignment: the image's id, hash or link (a target sends it as the URL, a bookmark as the id).</summary>
    private sealed record AstroBinAssignment(string? AstroBinImageId, string? AstroBinImageUrl);

    private const int SkyPreviewSize = 64;

    /// <summary>
    /// The sky preview of every scheduled target and bookmark that has none: the backend renders one
    /// from a sky survey; the stand-in makes this one plain dark PNG once, for all of them.
    /// </summary>
    private static readonly string SkyPreview = Convert.ToBase64String(PlainPng(SkyPreviewSize, SkyPreviewSize, 0x0b, 0x11, 0x20));

    /// <summary>A PNG of one plain colour.</summary>
    private static byte[] PlainPng(int width, int height, byte red, byte green, byte blue)
    {
        using var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(width, height, new SixLabors.ImageSharp.PixelFormats.Rgba32(red, green, blue));
        using var png = new MemoryStream();
        SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, png);
        return png.ToArray();
    }

    /// <summary>A scheduled target or bookmark with SkyPreview as its preview where it has none.</summary>
    private static JsonObject Preview(JsonObject document)
    {
        if (string.IsNullOrEmpty(Read<string>(document, "hipsImageDataBase64")))
        {
            (document["hipsImageDataBase64"], document["hipsImageContentType"]) = (SkyPreview, "image/png");
        }

        return document;
    }

    /// <summary>The body of PUT api/scheduler/captured-images/{id}/manual-override.</summary>
    private sealed record ManualGradeOverride(bool IsAccepted, string? GradeBand);

    /// <summary>A frame's metrics by the grading's metric keys; the centre offset is from its target's centre (RA in hours).</summary>
    private static Dictionary<string, double?> GradingMetrics(CapturedImageDto frame, ScheduledTargetDto target) => new(StringComparer.OrdinalIgnoreCase)
    {
        ["hfr"] = frame.HfdPixels,
        ["starCount"] = frame.StarCount,
        [AstroManagerImageGradingMetricKeys.Eccentricity] = frame.Eccentricity,
        [AstroManagerImageGradingMetricKeys.CameraTemperature] = frame.CameraTemperature,
        [AstroManagerImageGradingMetricKeys.CenterOffset] = AstroManagerImageGrading.ComputeCenterOffsetArcmin(frame.RightAscension, frame.Declination, target.RightAscension, target.Declination)
    };

    /// <summary>A kept community follow: who follows whom.</summary>
    private sealed record Follow(CommunityPublicUserLookupDto Follower, CommunityPublicUserLookupDto Followed);

    /// <summary>One cell of a CSV line: quoted (with "" for a quote, commas allowed) or plain.</summary>
    private static readonly Regex CsvCell = new("(?:^|,)(?:\"((?:[^\"]|\"\")*)\"|([^,]*))", RegexOptions.Compiled);

    /// <summary>
    /// The rows of a Telescopius list export: a header line, then an object a line. A cell fills the
    /// row field its header names (letters only; "Type" is the object type), numbers read
    /// invariantly; the coordinates are read with 009's CoordinateHelper (RA in hours) and the
    /// size's first dimension in arcminutes (' arcmin, ° degrees, " arcsec).
    /// </summary>
    private static List<TelescopiusImportRowDto> TelescopiusRows(string csv)
    {
        static List<string> Cells(string line) =>
            CsvCell.Matches(line).Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("\"\"", "\"") : m.Groups[2].Value.Trim()).ToList();
        var lines = csv.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        var fields = Cells(lines.FirstOrDefault() ?? string.Empty).Select(header => new string(header.Where(char.IsLetter).ToArray())).Select(header => header.Length == 0 ? null
            : typeof(TelescopiusImportRowDto).GetProperties().FirstOrDefault(p => p.Name.Contains(header, StringComparison.OrdinalIgnoreCase) || header.Contains(p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
        return lines.Skip(1).Select(line =>
        {
            var row = new TelescopiusImportRowDto();
            foreach (var (field, cell) in fields.Zip(Cells(line)).Where(c => c.First is not null && c.Second.Length > 0))
            {
                field!.SetValue(row, field.PropertyType == typeof(string) ? cell : double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : null);
            }

            row.RightAscensionDecimal = CoordinateHelper.TryParseRAUniversal(row.RightAscensionJ2000 ?? string.Empty, out var ra) ? ra : null;
            row.DeclinationDecimal = CoordinateHelper.TryParseDecUniversal(row.DeclinationJ2000 ?? string.Empty, out var dec) ? dec : null;
            row.SizeArcmin = Regex.Match(row.Size ?? string.Empty, "([0-9]+(?:\\.[0-9]+)?)\\s*(['\"°]?)") is { Success: true } size
                ? double.Parse(size.Groups[1].Value, CultureInfo.InvariantCulture) * (size.Groups[2].Value switch { "°" => 60, "\"" => 1 / 60d, _ => 1 })
                : null;
            return row;
        }).Where(row => row.CatalogueEntry.Length > 0).ToList();
    }
}
