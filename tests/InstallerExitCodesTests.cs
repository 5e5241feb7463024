/*
 * Pins how InstallerExitCodes.FromException maps an exception to an installer exit code and how
 * Describe names a code. The mapping walks the exception and then its inner exceptions, and takes
 * the first one it can classify. An outer exception that matches therefore wins over its inner
 * one.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Security;
using pl.elmetix.MyDeskViewerIns;

namespace eViewTests;

public class InstallerExitCodesTests
{
	[Fact]
	public void FromExceptionTakesTheFirstMatchInTheInnerChain()
	{
		// The outer InvalidOperationException is not classified, so the inner Win32Exception 1223
		// decides.
		Assert.Equal(InstallerExitCodes.CancelledByUser, InstallerExitCodes.FromException(new InvalidOperationException("x", new Win32Exception(1223))));
		Assert.Equal(InstallerExitCodes.PackageRejected, InstallerExitCodes.FromException(new Win32Exception(1260)));
		// An IOException is classified by its HResult: 0x80070070 gives DiskFull here.
		Assert.Equal(InstallerExitCodes.DiskFull, InstallerExitCodes.FromException(new IOException("full", unchecked((int)0x80070070))));
		// The outer Win32Exception does not match, so the inner IOException with HResult
		// 0x80070027 gives DiskFull.
		Assert.Equal(InstallerExitCodes.DiskFull, InstallerExitCodes.FromException(new Win32Exception("denied", new IOException("full", unchecked((int)0x80070027)))));
		// HttpRequestException matches first, so its inner cancel code 1223 is never reached.
		Assert.Equal(InstallerExitCodes.NetworkFailure, InstallerExitCodes.FromException(new HttpRequestException("x", new Win32Exception(1223))));
		Assert.Equal(InstallerExitCodes.NetworkFailure, InstallerExitCodes.FromException(new WebException("x")));
		Assert.Equal(InstallerExitCodes.NetworkFailure, InstallerExitCodes.FromException(new SocketException()));
		// TaskCanceledException, which HttpClient throws on a timeout, counts as a network failure
		// too.
		Assert.Equal(InstallerExitCodes.NetworkFailure, InstallerExitCodes.FromException(new TaskCanceledException()));
		Assert.Equal(InstallerExitCodes.PackageRejected, InstallerExitCodes.FromException(new SecurityException()));
		Assert.Equal(InstallerExitCodes.MiscellaneousFailure, InstallerExitCodes.FromException(new IOException("other")));
		// Nothing in the chain matches, so the fallback code is returned.
		Assert.Equal(InstallerExitCodes.MiscellaneousFailure, InstallerExitCodes.FromException(new Exception("x", new ArgumentException())));
	}

	/// <summary>
	/// A code with no entry, such as 42, gets the generic text.
	/// </summary>
	[Theory]
	[InlineData(InstallerExitCodes.Success, "Installation successful")]
	[InlineData(InstallerExitCodes.DiskFull, "Disk space is full")]
	[InlineData(42, "Unknown installer result")]
	public void DescribeNamesEachCode(int exitCode, string text)
	{
		Assert.Equal(text, InstallerExitCodes.Describe(exitCode));
	}
}
