/*
 * Contract for objects exposing a settable GenericKeyboard.LayoutType.
 */
using System;

namespace RalreNor.Screens.Components.Keyboards
{
    public interface ILayoutType
    {
        GenericKeyboard.LayoutType Type { get; set; }
    }
}
