using Shared.Model.DTO.Admin;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// Client licence contract; methods named Admin call admin routes and need admin rights.
/// </summary>
public interface IClientLicenseApiService
{
    /// <summary>
    /// Gets all active client licenses visible to the current user.
    /// </summary>
    Task<List<ClientLicenseDto>> GetLicensesAsync();

    /// <summary>
    /// Admin-only: gets every client license in the system (active and inactive) with owner and
    /// online count. Calls GET /api/admin/ClientLicense.
    /// </summary>
    Task<List<ClientLicenseDto>> GetAllLicensesAdminAsync();

    /// <summary>
    /// Gets a specific client license by ID.
    /// </summary>
    Task<ClientLicenseDto?> GetLicenseByIdAsync(Guid id);

    /// <summary>
    /// Creates a new client license.
    /// </summary>
    Task<ClientLicenseDto?> CreateLicenseAsync(CreateClientLicenseDto dto);

    /// <summary>
    /// Admin-only: creates a client license owned by an existing user, identified by e-mail.
    /// Calls POST /api/admin/ClientLicense.
    /// </summary>
    Task<ClientLicenseDto?> CreateLicenseAdminAsync(AdminCreateClientLicenseDto dto);

    /// <summary>
    /// Updates an existing client license.
    /// </summary>
    Task<ClientLicenseDto?> UpdateLicenseAsync(Guid id, UpdateClientLicenseDto dto);

    /// <summary>
    /// Admin-only: updates any user's license, including its assigned fixed-telescope
    /// configuration (<see cref="UpdateClientLicenseDto.ClientConfigurationId"/>).
    /// Calls PUT /api/admin/ClientLicense/{id}.
    /// </summary>
    Task<ClientLicenseDto?> UpdateLicenseAdminAsync(Guid id, UpdateClientLicenseDto dto);

    /// <summary>
    /// Activates a client license (sets SequenceStatus to Active).
    /// </summary>
    Task<ClientLicenseDto?> ActivateLicenseAsync(Guid id, ActivateClientLicenseDto dto);

    /// <summary>
    /// Deactivates a client license (sets SequenceStatus to Inactive).
    /// </summary>
    Task<ClientLicenseDto?> DeactivateLicenseAsync(Guid id);

    /// <summary>
    /// Admin-only: deactivates the target client's sequence, optionally with a client-visible
    /// maintenance reason. Calls PATCH /api/admin/ClientLicense/{id}/deactivate.
    /// </summary>
    Task DeactivateLicenseAdminAsync(Guid id, AdminDeactivateClientLicenseDto dto);

    /// <summary>
    /// Admin-only: reactivates a client whose sequence was deactivated, setting its
    /// SequenceStatus back to Activated and clearing the stored deactivation reason.
    /// Calls PATCH /api/admin/ClientLicense/{id}/reactivate.
    /// </summary>
    Task ReactivateLicenseAdminAsync(Guid id);

    /// <summary>
    /// Revokes a client license permanently.
    /// </summary>
    Task<bool> RevokeLicenseAsync(Guid id);

    /// <summary>
    /// Deletes a client license. See also <see cref="RevokeLicenseAsync"/> and <see cref="DeleteLicenseAdminAsync"/>.
    /// </summary>
    Task<bool> DeleteLicenseAsync(Guid id);

    /// <summary>
    /// Admin-only: permanently deletes a client license.
    /// Calls DELETE /api/admin/ClientLicense/{id}.
    /// </summary>
    Task DeleteLicenseAdminAsync(Guid id);

    /// <summary>
    /// Resets the machine ID for a client license.
    /// </summary>
    Task ResetMachineIdAsync(Guid id);
}
