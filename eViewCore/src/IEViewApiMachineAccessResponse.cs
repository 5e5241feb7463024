/*
 * Common shape for machine-access replies: a success flag plus a code and an error text.
 */
namespace pl.elmetix.eViewCore;

public interface IEViewApiMachineAccessResponse
{
	bool Ok { get; }
	string Code { get; }
	string Error { get; }
}
