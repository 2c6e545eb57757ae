/*
 * Declares an event-argument type that adds nothing to EventArgs, so it carries no data about the
 * event.
 */
using System;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows;
using System.Windows.Controls;
using WperHelper.Core;
using System.Windows;
using log4net;
using System.Media;
using System.Windows.Threading;
namespace Downloader
{
    /// <summary>
    /// Has no members, so every instance holds no state and any one can stand for another.
    /// </summary>
    public class DownloadTaskFinishedEventArgs : EventArgs
    {
    }
}
