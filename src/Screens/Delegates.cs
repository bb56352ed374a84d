/*
 * Delegate types used as callbacks across the screens. They cover parameterless and bool handlers,
 * and screen switching by ID or size with an optional animBack flag defaulting to false. They also
 * cover handlers taking a notification item, point, button item or orientation.
 */
using System;
using Microsoft.Xna.Framework;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Screens.Components.ButtonItems;
using RalreNor.DataLayer;

namespace RalreNor.Screens
{
    public delegate void BoolMethodHandler(bool b);
    public delegate void VoidMethodHandler();
    public delegate void SwitchSmallHandler(String screenID, Boolean animBack = false);
    public delegate void SwitchBigHandler(String screenID, Boolean animBack = false);
    public delegate void ChangeToSmallHandler(Boolean animBack = false);
    public delegate void ChangeToBigHandler(Boolean animBack = false);
    public delegate void NotifItemMethodHandler(NotifItem notifItem);
    public delegate void PointMethodHandler(Point p);
    public delegate void ButtonItemMethodHandler(AbsButtonItem item);
    public delegate void OrientationMethodHandler(OrientListener.OrientType orientation);
}
