/*
 * Defines which settings page and which guide section the main window can show.
 */
using MineTec.com.Models;
using MineTec.com.Services;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
namespace MineTec.com.View;
public enum SettingsPage { Listen, Speak }
public enum GuideSection { Top, VirtualDevice }
