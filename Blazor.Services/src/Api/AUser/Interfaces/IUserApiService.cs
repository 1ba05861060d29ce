using Shared.Model.DTO.Users;

namespace Blazor.Services.Api.AUser.Interfaces;

/// <summary>
/// API Service for CRUD related to user.
/// </summary>
public interface IUserApiService
{
    /// <summary>
    /// GET: Base User Data
    /// </summary>
    /// <returns>UserBaseDTO: The base data of the user.</returns>
    Task<UserBaseDTO?> GetUserBaseData();

    /// <summary>
    /// PUT: Updating the base data of the user.
    /// </summary>
    /// <param name="userBaseDTO">The new base data of the user.</param>
    /// <returns>UserBaseDTO: If successfull the base data of the newly updated user, otherwise Null.</returns>
    Task<UserBaseDTO?> UpdateUserBaseData(UserBaseDTO userBaseDTO);
}
