/*
 * Request holding a machine ID and its secret together with the alias to set.
 */
namespace pl.elmetix.eViewCore;

public sealed class EViewApiMachineAliasRequest
{
	public string MachineId { get; set; } = "";
	public string MachineSecret { get; set; } = "";
	public string Alias { get; set; } = "";
}
