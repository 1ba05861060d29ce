/*
 * Sequencer log levels, numbered 0 to 3 in alphabetical order rather than by severity.
 */
namespace Shared.Model.DTO.Client;

public enum SequencerLogLevel
{
    Error,
    Info,
    Success,
    Warning
}
