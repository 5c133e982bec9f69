/*
 * Exception carrying the tools' refusals to disable a user. Its message is a fixed header followed
 * by one "Tool : TextFormat" line per item.
 */
using Dravotra.EditUser.Lib.Abstractions.Dtos;

namespace Dravotra.EditUser.Lib.Abstractions.Exceptions;

public class CantDisableUserException(CantDisableUser cantDisableUser)
    : Exception("L'utilisateur ne peut pas être désactivé :\n" + string.Join("\n", cantDisableUser.Items.Select(i => $"{i.Tool} : {i.TextFormat}")))
{
    public CantDisableUser CantDisableUser { get; } = cantDisableUser;
}
