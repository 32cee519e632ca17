/*
 * Stand-in for the CMS's content model and admin shell (menu and protected modules), with only
 * the members that the module calls. Not the CMS itself.
 */
using System;
using System.Collections.Generic;

namespace EPiServer.DataAbstraction
{
    public class PropertyDefinition
    {
        public string Name { get; set; }
    }

    public class ContentType
    {
        public string Name { get; set; }
    }

    public class PageType : ContentType
    {
    }

    public class BlockType : ContentType
    {
    }
}

namespace EPiServer.Shell.Navigation
{
    public interface IMenuProvider
    {
        IEnumerable<MenuItem> GetMenuItems();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MenuProviderAttribute : Attribute
    {
    }

    public class MenuItem
    {
        public MenuItem(string text, string path, string url)
        {
            Text = text;
            Path = path;
            Url = url;
        }

        public string Text { get; }
        public string Path { get; }
        public string Url { get; }
        public int SortIndex { get; set; }
        public string AuthorizationPolicy { get; set; }
    }

    public class UrlMenuItem : MenuItem
    {
        public UrlMenuItem(string text, string path, string url) : base(text, path, url)
        {
        }
    }
}

namespace EPiServer.Shell.Modules
{
    public class ProtectedModuleOptions
    {
        public List<ModuleDetails> Items { get; } = new List<ModuleDetails>();
    }

    public class ModuleDetails
    {
        public string Name { get; set; }
    }
}
