/*
 * Checks the small rules built into shared DTOs and client session state. These cover deep copies
 * that must not share lists or arrays, filter resets, display strings and thresholds, goal and
 * subscription arithmetic, and a five-minute dashboard cache. Every test works only on objects it
 * creates itself, with no shared fixtures or setup.
 */
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.ATarget;
using Shared.Model.DTO.Common;
using Shared.Model.DTO.DSO;
using Shared.Model.DTO.Master;
using Shared.Model.DTO.Settings;
using Shared.Model.DTO.Users;
using Shared.Model.DTO.Weather;
using Shared.Model.Enums;

namespace Blazor.Tests;

public class SharedModelTests
{
    [Fact]
    public void TargetSearchFilterDeepCopy_CopiesListsInsteadOfSharingThem()
    {
        // Three reference members are set, a nullable list, a list and an array, so each copy path
        // is covered.
        var source = new TargetSearchFilterDto
        {
            Catalogs = new List<string> { "NGC" },
            CameraFilters = new List<ECameraFilter> { ECameraFilter.Ha },
            RaRange = new[] { 1.0, 5.0 }
        };

        // The copy is changed in place afterwards. Any change that shows on source means that
        // member was shared rather than copied.
        var copy = source.DeepCopy();
        copy.Catalogs!.Add("IC");
        copy.CameraFilters.Clear();
        copy.RaRange![0] = 9.0;

        // Source must still hold exactly its original list contents and array value.
        Assert.Equal(new[] { "NGC" }, source.Catalogs);
        Assert.Single(source.CameraFilters);
        Assert.Equal(1.0, source.RaRange[0]);
    }

    [Fact]
    public void TargetSearchFilterDeepCopy_KeepsTheIncludeUnknownFlags()
    {
        // Both flags are set to false, the opposite of the values Reset restores, so a copy that
        // fell back to defaults would fail.
        var source = new TargetSearchFilterDto { IncludeUnknownMagnitude = false, IncludeUnknownSize = false };

        var copy = source.DeepCopy();

        Assert.False(copy.IncludeUnknownMagnitude);
        Assert.False(copy.IncludeUnknownSize);
    }

    [Fact]
    public void TargetSearchFilterReset_RestoresIncludeUnknownDefaultsAndClearsCriteria()
    {
        // Non-default values for two flags, a nullable number and a bool, so Reset has something
        // to restore in each kind of member.
        var filter = new TargetSearchFilterDto
        {
            IncludeUnknownMagnitude = false,
            IncludeUnknownSize = false,
            MinPriority = 3,
            CommunityMosaicOnly = true
        };
        // The list is filled through its getter, so the empty check below proves Reset cleared
        // whatever list the property holds.
        filter.TargetListIds.Add(Guid.NewGuid());

        filter.Reset();

        Assert.True(filter.IncludeUnknownMagnitude);
        Assert.True(filter.IncludeUnknownSize);
        Assert.Null(filter.MinPriority);
        Assert.False(filter.CommunityMosaicOnly);
        Assert.Empty(filter.TargetListIds);
    }

    [Fact]
    public void TargetListItemDeepCopy_GivesNewIdAppliesNameModifierAndCopiesFilters()
    {
        var source = new TargetListItemDto { Id = Guid.NewGuid(), Name = "M31" };
        source.RelevantFilters.Add(ECameraFilter.L);

        // The modifier receives the old name, and its result becomes the copy's name.
        var copy = source.DeepCopy(nameModifier: n => n + " (Copy)");
        copy.RelevantFilters.Add(ECameraFilter.R);

        // A copy must get a new Id and its own filter list. Adding R to the copy leaves the source
        // with one filter.
        Assert.NotEqual(source.Id, copy.Id);
        Assert.Equal("M31 (Copy)", copy.Name);
        Assert.Single(source.RelevantFilters);
    }

    [Fact]
    public void ImageLibraryFilterType_IsRecognisedOnlyForItsOwnValue()
    {
        // The contract's own constant is recognised, and the search-filter type is not.
        Assert.True(ImageLibrarySavedFilterContract.IsImageLibraryFilterType(ImageLibrarySavedFilterContract.FilterType));
        Assert.False(ImageLibrarySavedFilterContract.IsImageLibraryFilterType(QuickFilterType.SearchFilter));
    }

    [Fact]
    public void AstroImageFileSizeDisplay_ScalesToTheLargestUnitBelow1024()
    {
        Assert.Equal("512 B", new AstroImageDto { FileSize = 512 }.FileSizeDisplay);
        // 1536 / 1024 = 1.5. The comma is replaced because the decimal separator follows the
        // current culture.
        Assert.Equal("1.5 KB", new AstroImageDto { FileSize = 1536 }.FileSizeDisplay.Replace(',', '.'));
        // 2 × 1024 × 1024 divides twice to exactly 2, which is shown without decimals.
        Assert.Equal("2 MB", new AstroImageDto { FileSize = 2L * 1024 * 1024 }.FileSizeDisplay);
    }

    [Fact]
    public void CollaborationGoal_MultiplierBelowOneCountsAsOne()
    {
        // 20 × 3 = 60. At multiplier 0 the count falls back to 20, the same as a multiplier of 1.
        var goal = new CommunityTargetCollaborationContributorGoalDto { GoalExposureCount = 20, GoalMultiplier = 3 };
        Assert.Equal(60, goal.EffectiveGoalExposureCount);
        goal.GoalMultiplier = 0;
        Assert.Equal(20, goal.EffectiveGoalExposureCount);
        // 30 exposures × 300 s = 9000 s.
        Assert.Equal(9000, new CommunityTargetCollaborationGoalAssignmentDto { GoalExposureCount = 30, ExposureTimeSeconds = 300 }.GoalSeconds);
    }

    [Fact]
    public void DsoBaseType_IsValidIsCaseSensitive()
    {
        Assert.True(DSOBaseType.IsValid(DSOBaseType.Galaxy));
        // Lower-case "galaxy" is rejected, so only the exact constant passes.
        Assert.False(DSOBaseType.IsValid("galaxy"));
    }

    [Fact]
    public void Subscription_SlotAndTrialRules()
    {
        // With billing on, using 3 of 3 slots leaves none free. With billing off, the slot count
        // no longer limits.
        var billed = new UserSubscriptionDto { BillingEnabled = true, UsedClientSlots = 3, TotalClientSlots = 3 };
        Assert.False(billed.HasAvailableClientSlot);
        billed.BillingEnabled = false;
        Assert.True(billed.HasAvailableClientSlot);

        // A trial that ended five days ago is still a trial but not active, and its remaining days
        // stop at 0 instead of going negative.
        var trial = new UserSubscriptionDto { Status = SubscriptionStatusDto.Trial, TrialEndDate = DateTime.UtcNow.AddDays(-5) };
        Assert.True(trial.IsTrial);
        Assert.False(trial.IsActive);
        Assert.Equal(0, trial.TrialDaysRemaining);
        // The subscription flag alone makes the account active and no longer a trial, whatever the
        // trial end date says.
        trial.HasStripeSubscription = true;
        Assert.True(trial.IsActive);
        Assert.False(trial.IsTrial);
    }

    [Fact]
    public void WeatherQualityDescription_FollowsThresholds()
    {
        // 80 maps to Excellent, 20 is still Poor and 19.9 drops to Very Poor, so 20 is the lowest
        // value counted as Poor.
        Assert.Equal("Excellent", new WeatherForecastDto { ObservingQuality = 80 }.QualityDescription);
        Assert.Equal("Poor", new WeatherForecastDto { ObservingQuality = 20 }.QualityDescription);
        Assert.Equal("Very Poor", new WeatherForecastDto { ObservingQuality = 19.9 }.QualityDescription);
    }

    [Fact]
    public void SchedulerDashboardCache_IsValidForFiveMinutesAndOnlyForTheSameFilters()
    {
        var observatoryId = Guid.NewGuid();
        // Cached four minutes ago for one observatory.
        var state = new Blazor.Model.SessionData.SchedulerDashboardState
        {
            DataCacheTime = DateTime.UtcNow.AddMinutes(-4),
            CachedTargets = new(),
            CachedTargetsObservatoryId = observatoryId
        };

        Assert.True(state.IsCacheValid);
        // Targets are valid only for the same observatory with a null second argument. A different
        // second id, or a null observatory, fails.
        Assert.True(state.AreCachedTargetsValid(observatoryId, null));
        Assert.False(state.AreCachedTargetsValid(observatoryId, Guid.NewGuid()));
        Assert.False(state.AreCachedTargetsValid(null, null));

        // Once the cache is five minutes old it is no longer valid.
        state.DataCacheTime = DateTime.UtcNow.AddMinutes(-5);
        Assert.False(state.IsCacheValid);
    }

    [Fact]
    public void SchedulerDashboardClearCache_DropsTargetsAndInvalidates()
    {
        var state = new Blazor.Model.SessionData.SchedulerDashboardState
        {
            DataCacheTime = DateTime.UtcNow,
            CachedTargets = new(),
            CachedTargetsObservatoryId = Guid.NewGuid()
        };

        // Clearing must both drop the targets with their observatory id and make the time-based
        // check fail.
        state.ClearCache();

        Assert.False(state.IsCacheValid);
        Assert.Null(state.CachedTargets);
        Assert.Null(state.CachedTargetsObservatoryId);
    }
}
