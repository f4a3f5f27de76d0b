/*
 * Holds a user's numeric id, email, first name and surnames; all four are required at creation.
 */
namespace SYSATIX.Shared.Clases.Helpers.Entorno;

public record HUsuario
{
    public required long UsuarioId { get; set; }
    public required string UsuarioEmail { get; set; }
    public required string Nombre { get; set; }
    public required string Apellidos { get; set; }
}
