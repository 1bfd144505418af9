/*
 * InfosEnum is the base of the classes that list the keys of a configuration, a style
 * or a data node. Value is the key read in the json files.
 */
public enum InfosType
{
    Node,
    NodeArray,
    String,
    StringArray,
    Integer,
    Float,
    FloatArray,
    Boolean,
    Vector2,
    Vector3,
    Color,
    Image,
    ImageArray
}

public enum EnumerationType
{
    Config,
    Style,
    Data
}

public enum MenuType
{
    Main,
    MenuItem,
    Other
}

public enum Template
{
    All,
    Komura,
    Departemental,
    Vertikeasy
}

public abstract class InfosEnum
{
    public string Value { get; private set; }

    protected InfosEnum(string name, InfosType type, string desc, Template template, InfosEnum parent = null)
    {
        Value = name;
    }

    public abstract EnumerationType GetEnumType();
    public abstract string GetRefClassName();
    public abstract MenuType GetMenuType();
}
