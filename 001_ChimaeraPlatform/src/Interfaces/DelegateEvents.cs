/*
 * Declares two delegate types whose handlers each receive a callback, one taking a
 * FirstLaunchConfiguration.
 */
using System;
using ChimaeraPlatform.Internal;
using ChimaeraPlatform.Models;

namespace ChimaeraPlatform.Interfaces
{
    public delegate void FirstLaunchDelegate(Action<FirstLaunchConfiguration> callback);
    public delegate void WalletNotRunningDelegate(Action callback);
}
