/*
 * Class-level attribute holding a title and a link, both set once in the constructor and read-only
 * afterward.
 */
namespace Client.Components.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class TabPageAttribute : Attribute
{
    public string Title { get; }
    public string Link { get; }

    public TabPageAttribute(string title, string link)
    {
        Title = title;
        Link = link;
    }
}
