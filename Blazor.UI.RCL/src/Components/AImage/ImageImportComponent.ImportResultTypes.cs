/*
 * Holds helpers for the create-target dialog and the header-edit target check, queues FITS header
 * write-backs during review, and declares private result and work-item types. These types carry
 * plate-solve outcomes, import counts and pending image create or link work through the
 * component's import and review steps.
 */
using Blazor.UI.RCL.Components.Scheduler;
using Blazor.UI.RCL.Helpers;
using Blazor.UI.RCL.Services;
using Shared.Model.DTO.AImage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.UI.RCL.Components.AImage;

public partial class ImageImportComponent : ApplicationComponentBase, IAsyncDisposable
{
	/// <summary>
	/// Clearing both fields discards the group and image that the create-target dialog was opened
	/// for.
	/// </summary>
	private void CancelCreateTargetDialog()
	{
		_groupForCreation = null;
		_pendingImageForCreation = null;
	}

	/// <summary>
	/// The cast throws InvalidCastException if the value is not a CreateScheduledTargetDialog, and
	/// each call replaces the stored reference.
	/// </summary>
	private void CaptureCreateTargetDialogReference(object value)
	{
		_createTargetDialog = (CreateScheduledTargetDialog)value;
	}

	/// <summary>
	/// Only queues a write-back and writes nothing to disk. It returns without queueing when the
	/// write-back option is off, the file no longer exists, or FitsMetadataService reports that the
	/// file cannot take embedded headers. The saved image's checksum is used first, with the
	/// pending checksum as fallback. Metric headers are copied into a case-insensitive dictionary
	/// of boxed values, so two keys that differ only in case, such as "HFR" and "hfr", make
	/// ToDictionary throw ArgumentException.
	/// </summary>
	private void AggregateReviewWriteBackAndMetrics(
		ImageImportComponent.PendingImageImport pending,
		AstroImageDto savedImage,
		ImageImportComponent.ResolvedImagingGoalContext? imagingGoalContext,
		IReadOnlyDictionary<string, string> computedMetricHeaders,
		ref ImageImportComponent.ReviewCreationTimingAccumulator reviewAccumulator)
	{
		if (!_writeAstroManagerFitsHeaders || !File.Exists(pending.FilePath))
		{
			return;
		}

		if (!FitsMetadataService.SupportsEmbeddedHeaderWriteback(pending.FilePath))
		{
			return;
		}

		reviewAccumulator.pendingHeaderWriteBacks.Add(new ImageImportComponent.ReviewFitsHeaderWriteBackItem(
			pending,
			savedImage.Id,
			savedImage.Checksum ?? pending.Checksum,
			imagingGoalContext?.GoalId,
			computedMetricHeaders.ToDictionary(
				header => header.Key,
				header => (object)header.Value,
				StringComparer.OrdinalIgnoreCase)));
	}

	/// <summary>
	/// Each step uses the null-forgiving operator, so this throws when no image is selected for
	/// header edit, when its TargetSuggestion is null, or when that suggestion's Id has no value.
	/// </summary>
	private bool MatchesHeaderEditTarget(ScheduledTargetDto target)
	{
		return target.Id == _selectedImageForHeaderEdit!.TargetSuggestion!.Id!.Value;
	}

	/// <summary>
	/// The factories set SolveResult on success and FailureReason on failure, leaving the other
	/// null. A null attempts list becomes an empty array, so Attempts is never null after either
	/// factory.
	/// </summary>
	private sealed class AstapSolveExecutionResult
	{
		public PlateSolveRefreshResult? SolveResult { get; init; }

		public string? FailureReason { get; init; }

		public string? WarningMessage { get; init; }

		public AstapSolveAttemptInfo? SolvedAttempt { get; init; }

		public static AstapSolveExecutionResult Succeeded(
			PlateSolveRefreshResult solveResult,
			string? warningMessage,
			IReadOnlyList<AstapSolveAttemptInfo>? attempts = null,
			AstapSolveAttemptInfo? solvedAttempt = null)
		{
			return new AstapSolveExecutionResult
			{
				SolveResult = solveResult,
				WarningMessage = warningMessage,
				Attempts = attempts ?? Array.Empty<AstapSolveAttemptInfo>(),
				SolvedAttempt = solvedAttempt,
			};
		}

		public static AstapSolveExecutionResult Failed(
			string? failureReason,
			IReadOnlyList<AstapSolveAttemptInfo>? attempts = null)
		{
			return new AstapSolveExecutionResult
			{
				FailureReason = failureReason,
				Attempts = attempts ?? Array.Empty<AstapSolveAttemptInfo>(),
			};
		}

		public IReadOnlyList<AstapSolveAttemptInfo> Attempts { get; init; } = Array.Empty<AstapSolveAttemptInfo>();
	}

	/// <summary>
	/// Values ignores case in key lookups, so "RA" and "ra" find the same entry.
	/// </summary>
	private sealed class AstapIniResult
	{
		public bool PlateSolved { get; init; }

		public string? Error { get; init; }

		public string? Warning { get; init; }

		public string? CommandLine { get; init; }

		public IReadOnlyDictionary<string, string> Values { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// SolvedHeaders also compares keys without regard to case.
	/// </summary>
	private sealed class PlateSolveRefreshResult
	{
		public double RightAscensionHours { get; set; }

		public double DeclinationDegrees { get; set; }

		public double? RotationAngleDegrees { get; set; }

		public Dictionary<string, string> SolvedHeaders { get; set; } = new(StringComparer.OrdinalIgnoreCase);

	}

	/// <summary>
	/// Keeps the image's earlier values beside the solved ones. The earlier values are nullable
	/// because an image may lack them, while solved right ascension and declination are always set.
	/// </summary>
	private sealed class PendingPlateSolveProposal
	{
		public double? PreviousRightAscension { get; set; }

		public double? PreviousDeclination { get; set; }

		public double? PreviousRotationAngle { get; set; }

		public float? PreviousPositionAngle { get; set; }

		public double SolvedRightAscension { get; set; }

		public double SolvedDeclination { get; set; }

		public double? SolvedRotationAngle { get; set; }

		public double? SolvedPositionAngle { get; set; }

		public Dictionary<string, string> SolvedHeaders { get; set; } = new(StringComparer.OrdinalIgnoreCase);

		public string? WarningMessage { get; set; }
	}

	/// <summary>
	/// The four counters are set separately. SkippedFiles keeps a reason for each path, while
	/// FailedFiles holds only the paths.
	/// </summary>
	private class ImportResult
	{
		public int ImportedCount { get; set; }

		public int DuplicateCount { get; set; }

		public int SkippedCount { get; set; }

		public int FailedCount { get; set; }

		public List<SkippedImportFile> SkippedFiles { get; set; } = new();

		public List<string> FailedFiles { get; set; } = new();

	}



	private sealed record SkippedImportFile(
		string FilePath,
		string Reason);

	private sealed record ReviewWarningItem(
		string FileName,
		string FilePath,
		IReadOnlyList<string> Warnings);

	/// <summary>
	/// AdditionalHeaders receives the object-valued copy built in
	/// AggregateReviewWriteBackAndMetrics, and Checksum is never null there because of its
	/// fallback.
	/// </summary>
	private sealed record ReviewFitsHeaderWriteBackItem(
		ImageImportComponent.PendingImageImport Pending,
		Guid AstroImageId,
		string Checksum,
		Guid? ImagingGoalId,
		IReadOnlyDictionary<string, object> AdditionalHeaders);

	private sealed record PendingAstroImageCreateItem(
		ImageImportComponent.PendingImageImport Pending,
		AstroImageDto ImageDto,
		ImageImportComponent.ResolvedPanelAssignment PanelAssignment,
		ImageImportComponent.ResolvedImagingGoalContext? ImagingGoalContext,
		IReadOnlyDictionary<string, string> ComputedMetricHeaders);

	private sealed record PendingCapturedImageLinkItem(
		AstroImageDto AstroImage,
		ImageImportComponent.PendingImageImport Pending,
		ImageImportComponent.ResolvedPanelAssignment PanelAssignment,
		ImageImportComponent.ResolvedImagingGoalContext? ImagingGoalContext);
}
