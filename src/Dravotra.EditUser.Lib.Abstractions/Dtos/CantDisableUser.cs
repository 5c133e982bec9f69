namespace Dravotra.EditUser.Lib.Abstractions.Dtos;

public class CantDisableUser
{
    public List<CantDisabledUserExceptionItem> Items { get; set; } = [];
}

public class CantDisabledUserExceptionItem
{
    public string Tool { get; set; } = "";
    public string? TextFormat { get; set; }
}

/// <summary>Réponse d'un outil : l'utilisateur peut-il être désactivé, sinon ce qui reste ouvert.</summary>
public class UserDisablingInfo
{
    public bool IsOk { get; set; }
    public string? TextFormat { get; set; }
}
