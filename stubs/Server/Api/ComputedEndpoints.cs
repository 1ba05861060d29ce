// Stand-in for the backend web API's computed routes: the astronomy routes answer through the
// project's own AASharpAstronomyService (009) with 008's request and response types, and the DSO
// detail, the online DSO search, the image import's batch and captured frames, the target-list add
// routes and the lists' item counts, the scheduled targets' goals (filled from their exposure
// templates), their progress from the frames and a target's frame summary and micro thumbnails
// are computed from the kept documents, and so are the filter moon profiles (each filter of the
// kept equipment with the profile kept for it).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Astro;
using Shared.Model.DTO.Client;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Scheduler;
using Shared.Model.Offline;
using Blazor.Services.Api;
using Shared.Services.Astronomy;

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

    /// <summary>The body of POST api/astronomy/astronomical-data-with-moon-avoidance.</summary>
    private sealed record NightRequest(ObservatoryDto Observatory, DateTime SelectedDate);

    /// <summary>The body of POST api/targetlistitem/from-dso and .../from-coordinates (RA in degrees).</summary>
    private sealed record ListItemRequest(Guid? DsoId, string? Name, double RightAscension, double Declination,
        List<Guid> TargetListIds, int Priority, string? Notes, string? Description);

    public static void MapComputed(this WebApplication app, DocumentStore store)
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
            store.Put(FilterProfiles, JsonSerializer.SerializeToNode(kept, Web)!, merge: false);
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
                store.Put($"{captured}/{image.Id}", JsonSerializer.SerializeToNode(image, Web)!, merge: false);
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
            return Results.Json(store.Post(targets, FillGoals(store, target)), statusCode: StatusCodes.Status201Created);
        });
        app.MapPut("/api/scheduler/targets/{id:guid}", (Guid id, JsonObject target) =>
            Results.Json(ApiEndpoints.Update(store, $"{targets}/{id}", FillGoals(store, target))));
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
        app.MapGet("/api/scheduler/captured-images/target/{targetId:guid}/summary", (Guid targetId) =>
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
        });
        app.MapGet("/api/scheduler/captured-images/target/{targetId:guid}/micro-thumbnails", (Guid targetId) =>
            TargetFrames(targetId).Where(f => !string.IsNullOrEmpty(f.MicroThumbnailBase64))
                .ToDictionary(f => f.Id, f => f.MicroThumbnailBase64!));

        // A frame's thumbnails (the import's and the grid's backfill) are kept on the frame, which it answers.
        app.MapPut("/api/scheduler/captured-images/{id:guid}/thumbnails", (Guid id, CapturedImageThumbnailUpdateDto request) =>
        {
            if (Read<CapturedImageDto>(store, $"{captured}/{id}") is not { } frame)
            {
                return Results.NotFound();
            }

            (frame.ThumbnailBase64, frame.MicroThumbnailBase64) = (request.ThumbnailBase64, request.MicroThumbnailBase64);
            store.Put($"{captured}/{id}", JsonSerializer.SerializeToNode(frame, Web)!, merge: false);
            return Results.Json(frame);
        });

        // Direct messages: a new chat (or the kept chat with that user, unless a new one is asked
        // for) takes the first message and a reply joins its chat, kept in the chats the hub names.
        const string chats = "api/communitytarget/messages/threads";
        Func<HttpContext, CommunityDirectMessageThreadDto, string, CommunityDirectMessageDto> addMessage = (context, chat, body) =>
        {
            var message = new CommunityDirectMessageDto
            {
                Id = Guid.NewGuid(),
                ThreadId = chat.Id,
                SenderUserId = Guid.TryParse(context.User.FindFirst("sub")?.Value, out var sender) ? sender : Guid.Empty,
                SenderUserName = (string?)store.Get("api/users/profile")?["userName"],
                Body = body,
                IsSentByCurrentUser = true,
                CreatedAt = DateTime.UtcNow
            };
            chat.Messages.Add(message);
            (chat.LastMessageAt, chat.LastMessagePreview) = (message.CreatedAt, message.Body);
            store.Put($"{chats}/{chat.Id}", JsonSerializer.SerializeToNode(chat, Web)!, merge: false);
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

        // The target-list "add" jobs: each named list gets an item built from the request (and the
        // kept catalogue object for from-dso), kept in the item collection the lists read.
        Func<ListItemRequest, IResult> addToLists = request =>
        {
            var dso = request.DsoId is { } dsoId && store.Get($"{Catalogue}/{dsoId}") is { } kept ? ToDto(kept) : null;
            if (request.DsoId is not null && dso is null)
            {
                return Results.NotFound();
            }

            var lists = Read<List<TargetListDto>>(store, "api/targetlist") ?? [];
            var items = request.TargetListIds.Select(listId => new TargetListItemDto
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
                CreatedAt = DateTime.UtcNow
            }).ToList();
            store.Post("api/targetlistitem", JsonSerializer.SerializeToNode(items, Web)!);
            return Results.Json(items);
        };
        app.MapPost("/api/targetlistitem/from-dso", addToLists);
        app.MapPost("/api/targetlistitem/from-coordinates", addToLists);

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
        const string community = "api/communitytarget";
        const string hub = $"{community}/collaboration/hub";
        string ProjectRoute(Guid targetId) => $"{community}/{targetId}/collaboration-project";
        (string Route, CommunityTargetCollaborationProjectDto Project)? Find(Func<CommunityTargetCollaborationProjectDto, bool> match) =>
            store.Routes().Where(r => r.StartsWith(community + "/") && r.EndsWith("/collaboration-project") && r.Count(c => c == '/') == 3)
                .Select(r => (r, Read<CommunityTargetCollaborationProjectDto>(store, r)!)).Where(p => match(p.Item2)).Cast<(string, CommunityTargetCollaborationProjectDto)?>().FirstOrDefault();
        void Keep(string route, CommunityTargetCollaborationProjectDto project) =>
            store.Put(route, JsonSerializer.SerializeToNode(project, Web)!, merge: false);
        (Guid Id, string? UserName, string? Name) Viewer(HttpContext context) =>
            (Guid.TryParse(context.User.FindFirst("sub")?.Value, out var id) ? id : Guid.Empty,
                context.User.FindFirst("preferred_username")?.Value, context.User.FindFirst("name")?.Value);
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
        CommunityGroupChatDto Chat(Guid projectId, Guid viewer)
        {
            var chat = Read<CommunityGroupChatDto>(store, $"{community}/collaboration-project/{projectId}/chat") ?? new CommunityGroupChatDto { CollaborationProjectId = projectId };
            var lastRead = store.Get($"{community}/collaboration-project/{projectId}/chat/read")?[viewer.ToString()]?.GetValue<DateTime>();
            chat.Messages.ForEach(m => m.IsSentByCurrentUser = m.SenderUserId == viewer);
            (chat.Kind, chat.CanPost, chat.CurrentUserLastReadAt, chat.MessageCount) = (CommunityGroupChatKind.CollaborationProject, true, lastRead, chat.Messages.Count);
            chat.UnreadCount = chat.Messages.Count(m => !m.IsSentByCurrentUser && m.CreatedAt > (lastRead ?? DateTime.MinValue));
            (chat.LastMessagePreview, chat.LastMessageAt) = (chat.Messages.LastOrDefault()?.Body, chat.Messages.LastOrDefault()?.CreatedAt);
            return chat;
        }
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
            Keep(found.Route, found.Project);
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
            Keep(ProjectRoute(targetId), project);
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
            var trusted = new CommunityTargetTrustedCollaboratorDto
            {
                UserId = application.ApplicantUserId, UserName = application.ApplicantUserName, UserDisplayName = application.ApplicantDisplayName,
                AddedFromCommunityTargetId = found.Project.CommunityTargetId, AddedFromCommunityTargetName = Target(found.Project.CommunityTargetId)?.Name, CreatedAt = DateTime.UtcNow
            };
            store.Put(hub, new JsonObject { ["trustedCollaborators"] = JsonSerializer.SerializeToNode(Trusted().Where(t => t.UserId != trusted.UserId).Append(trusted), Web) }, merge: true);
            return Results.Json(trusted);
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
        {
            var viewer = Viewer(context);
            var chat = Chat(projectId, viewer.Id);
            var message = new CommunityGroupChatMessageDto { Id = Guid.NewGuid(), SenderUserId = viewer.Id, SenderDisplayName = viewer.Name ?? viewer.UserName, Body = request.Body, IsSentByCurrentUser = true, CreatedAt = DateTime.UtcNow };
            chat.Messages.Add(message);
            store.Put($"{community}/collaboration-project/{projectId}/chat", JsonSerializer.SerializeToNode(chat, Web)!, merge: false);
            return message;
        });
        app.MapPut($"/{community}/collaboration-project/{{projectId:guid}}/chat/read", (HttpContext context, Guid projectId) =>
            store.Put($"{community}/collaboration-project/{projectId}/chat/read", new JsonObject { [Viewer(context).Id.ToString()] = DateTime.UtcNow }, merge: true));
        app.MapGet($"/{community}/users/suggestions", (string? query, int? take) =>
            Users().Where(u => $"{u.UserName} {u.PublicLabel}".Contains(query ?? string.Empty, StringComparison.OrdinalIgnoreCase)).Take(take ?? 8));
    }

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
}
