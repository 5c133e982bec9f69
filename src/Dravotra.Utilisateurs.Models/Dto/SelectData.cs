/*
 * One selectable option: a typed value, its label and optional metadata.
 */
namespace Dravotra.Utilisateurs.Models.Dto;

public class SelectData<T>
{
    public T Value { get; set; } = default!;
    public string DisplayName { get; set; } = "";
    public string? Metadata { get; set; }
}
