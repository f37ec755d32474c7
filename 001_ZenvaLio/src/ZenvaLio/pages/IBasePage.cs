/*
 * Declares a contract that lets a page receive an untyped extra-data object.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZenvaLio.pages
{
    public interface IBasePage
    {
        void SetExtraData(Object ExtraData);
    }
}
