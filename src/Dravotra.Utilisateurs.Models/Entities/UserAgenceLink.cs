/*
 * Links a user to an agency, with the user's optional service there and an enabled flag.
 */
using Nabu.Data.Models;

namespace Dravotra.Utilisateurs.Models.Entities;

public class UserAgenceLink : Entity
{
    public string IdUser { get; set; } = "";
    public string IdAgence { get; set; } = "";
    public string? IdService { get; set; }
    public bool Enabled { get; set; }
}
