/*
 * Two stored entities; a Client keeps its creator as text, empty by default.
 */
using Nabu.Data.Models;

namespace Dravotra.Communs.Models.Entities;

public class NumeroDeCompte : Entity;

public class Client : Entity
{
    public string Createur { get; set; } = "";
}
