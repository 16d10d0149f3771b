/*
 * Stand-in for SharePoint's web part pages (not SharePoint itself): a web part that renders and
 * posts back like a panel and whose settings are kept in a file between requests, the tool pane
 * that shows its tool parts in edit mode, and the attributes the parts carry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage
    {
        None,
        Personal,
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class WebPartStorageAttribute : Attribute
    {
        /// <summary>
        /// The storage level is ignored in this stub, and WebPart keeps every public settable
        /// property of a derived part. In SharePoint, Storage.None keeps a property from being
        /// persisted.
        /// </summary>
        public WebPartStorageAttribute(Storage storage)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
        }
    }

    /// <summary>
    /// Keeps the public settable properties of the derived part between requests, by page and ID,
    /// in the file that StandInSettings.WebPartStorageFile names, as the host's web part storage does.
    /// </summary>
    public class WebPart : Panel, INamingContainer
    {
        private static readonly object StorageLock = new object();

        public PartChromeType ChromeType { get; set; }
        public WebPartExportMode ExportMode { get; set; }
        public string Title { get; set; }

        public virtual ToolPart[] GetToolParts()
        {
            // Both tool parts are empty in this stub and render only an untitled fieldset. In
            // SharePoint, WebPartToolPart edits the part's standard properties and
            // CustomPropertyToolPart edits its custom ones.
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        private IEnumerable<PropertyInfo> StoredProperties()
        {
            for (Type type = GetType(); type != typeof(WebPart); type = type.BaseType)
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        yield return property;
        }

        private XElement Stored(XDocument storage)
        {
            string key = Page.AppRelativeVirtualPath + "|" + UniqueID;
            XElement part = storage.Root.Elements("part").FirstOrDefault(element => (string)element.Attribute("key") == key);
            if (part == null)
                storage.Root.Add(part = new XElement("part", new XAttribute("key", key)));
            return part;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            XElement stored;
            lock (StorageLock)
                stored = Stored(LoadStorage());
            foreach (PropertyInfo property in StoredProperties())
            {
                XElement value = stored.Element(property.Name);
                if (value != null)
                    property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value.Value), null);
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            lock (StorageLock)
            {
                XDocument storage = LoadStorage();
                XElement stored = Stored(storage);
                stored.RemoveNodes();
                foreach (PropertyInfo property in StoredProperties())
                {
                    object value = property.GetValue(this, null);
                    if (value != null)
                        stored.Add(new XElement(property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value)));
                }
                storage.Save(StandInSettings.WebPartStorageFile);
            }
            base.OnUnload(e);
        }

        private static XDocument LoadStorage()
        {
            return File.Exists(StandInSettings.WebPartStorageFile) ? XDocument.Load(StandInSettings.WebPartStorageFile) : new XDocument(new XElement("parts"));
        }
    }

    /// <summary>
    /// One panel of the tool pane: its title, then what RenderToolPart writes.
    /// </summary>
    public class ToolPart : Control
    {
        public string Title { get; set; }
        public bool AllowMinimize { get; set; }
        public ToolPane ParentToolPane { get; internal set; }

        public virtual void ApplyChanges()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<fieldset><legend>" + System.Web.HttpUtility.HtmlEncode(Title) + "</legend>");
            RenderToolPart(writer);
            writer.Write("</fieldset>");
        }

        protected virtual void RenderToolPart(HtmlTextWriter output)
        {
            RenderChildren(output);
        }
    }

    public class WebPartToolPart : ToolPart
    {
    }

    public class CustomPropertyToolPart : ToolPart
    {
    }

    /// <summary>
    /// Shows the tool parts of the web part named by WebPartID, with an Apply button that applies
    /// each of them.
    /// </summary>
    public class ToolPane : Control, INamingContainer
    {
        private const string ElementId = "MSOTlPn";
        private readonly List<ToolPart> _toolParts = new List<ToolPart>();

        public string WebPartID { get; set; }

        public WebPart SelectedWebPart
        {
            get { return (WebPart)NamingContainer.FindControl(WebPartID); }
        }

        public static string GetShowExtensibleToolPaneEvent(string webPartQualifier)
        {
            // The qualifier is ignored, and the script only scrolls the pane's element into view
            // rather than opening a pane for that part as SharePoint's script does.
            return "document.getElementById('" + ElementId + "').scrollIntoView()";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            foreach (ToolPart toolPart in SelectedWebPart.GetToolParts())
            {
                if (toolPart == null)
                    continue;
                toolPart.ParentToolPane = this;
                _toolParts.Add(toolPart);
                Controls.Add(toolPart);
            }
            Button apply = new Button();
            apply.ID = "Apply";
            apply.Text = "Apply";
            apply.Click += delegate
            {
                foreach (ToolPart toolPart in _toolParts)
                    toolPart.ApplyChanges();
            };
            Controls.Add(apply);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ElementId + "\">");
            RenderChildren(writer);
            writer.Write("</div>");
        }
    }
}
