/*
 * Maps OptFldDescriptors.xml, read from the executing assembly's folder, onto objects through
 * XmlSerializer. The root application element holds module elements. Each module holds an
 * optional-fields setup element, a wrapped list of locations and a wrapped list of tables. The
 * lookup methods all start from GetModule. They return null when the module or the item is not
 * found, so callers must check for null rather than catch exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace LansaTra
{
  [XmlRoot("application")]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class OptFldDescriptor
  {
    /// <summary>
    /// Module elements sit directly under the root, without a wrapper element.
    /// </summary>
    [XmlElement("module")]
    public List<ModuleElement> Modules
    {
      get;
      set;
    }

    /// <summary>
    /// This is a linear, case-insensitive ordinal search. With duplicate ids, the first module in
    /// file order wins.
    /// </summary>
    public ModuleElement GetModule(string moduleId)
    {
      foreach (var m in Modules)
      {
        if (string.Compare(m.Id, moduleId, StringComparison.OrdinalIgnoreCase) == 0)
        { 
          return m; 
        }
      }
      return null;
    }

    public OptionalFieldsSetupElement GetSetup(string moduleId)
    {
      var module = GetModule(moduleId);
      if (module == null)
      {
        return null;
      }
      return module.OptfieldsSetup;
    }

    /// <summary>
    /// Location ids are compared as integers, after the attribute has been parsed during
    /// deserialization.
    /// </summary>
    public LocationElement GetLocation(string moduleId, int locationId)
    {
      var module = GetModule(moduleId);
      if (module == null)
      {
        return null;
      }
      foreach (var l in module.Locations)
      {
        if (l.Id == locationId)
        {
          return l;
        }
      }
      return null;
    }

    /// <summary>
    /// Table names are matched case-insensitively. For example, "abc" finds a table declared as
    /// "ABC".
    /// </summary>
    public TableElement GetTable(string moduleId, string tableName)
    {
      var module = GetModule(moduleId);
      if (module == null)
      {
        return null;
      }
      foreach (var t in module.Tables)
      {
        if (string.Compare(t.Name, tableName, StringComparison.OrdinalIgnoreCase) == 0)
        {
          return t;
        }
      }
      return null;
    }

    /// <summary>
    /// A missing file returns null instead of throwing. Malformed XML makes Deserialize throw, and
    /// that exception reaches the caller.
    /// </summary>
    internal static OptFldDescriptor LoadDescriptor()
    {
      var filepath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OptFldDescriptors.xml");
      if (!File.Exists(filepath))
      {
        return null;
      }
      TextReader reader = null;
      try
      {
        var serializer = new XmlSerializer(typeof(OptFldDescriptor));
        reader = new StreamReader(filepath);
        var optFldDesc = (OptFldDescriptor)serializer.Deserialize(reader);
        reader.Close();
        reader.Dispose();
        // Setting the reader to null after the explicit close stops the finally block from closing
        // it a second time.
        reader = null;
        return optFldDesc;
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
          reader.Dispose();
        }
      }
    }
  }

  [XmlType("module")]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class ModuleElement
  {
    [XmlAttribute("id")]
    public string Id
    {
      get;
      set;
    }

    string _name;
    [XmlAttribute("name")]
    public string Name
    {
      // The name falls back to Id when the attribute is absent, empty or whitespace. For example,
      // id "M1" with name "  " returns "M1".
      get
      {
        if (!string.IsNullOrWhiteSpace(_name))
        {
          return _name;
        }
        return Id;
      }
      set
      {
        _name = value;
      }
    }

    [XmlElement("optional_fields_setup")]
    public OptionalFieldsSetupElement OptfieldsSetup
    {
      get;
      set;
    }
    
    /// <summary>
    /// XmlArray expects a locations wrapper element whose children are location elements, matching
    /// LocationElement's XmlType.
    /// </summary>
    [XmlArray("locations")]
    public List<LocationElement> Locations
    {
      get;
      set;
    }
      
    [XmlArray("tables")]
    public List<TableElement> Tables
    {
      get;
      set;
    }
  }

  [XmlType("optional_fields_setup")]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class OptionalFieldsSetupElement
  {
    [XmlAttribute("header")]
    public string HeaderName
    {
      get;
      set;
    }
    
    [XmlAttribute("detail")]
    public string DetailName
    {
      get;
      set;
    }
  }

  [XmlType("location")]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class LocationElement
  {
    [XmlAttribute("id")]
    public int Id
    {
      get;
      set;
    }
    
    [XmlAttribute("description")]
    public string Description
    {
      get;
      set;
    }
}

  [XmlType("table")]
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  public class TableElement
  {
    public TableElement()
    {
      // This default applies only when the attribute is absent. An attribute given as blank
      // overwrites it, and OptFldTable handles that case.
      ParentCountField = "VALUES";
    }
    [XmlAttribute("name")]
    public string Name
    {
      get;
      set;
    }
  
    [XmlAttribute("parent")]
    public string Parent
    {
      get;
      set;
    }
   
    [XmlAttribute("parent_count_field")]
    public string ParentCountField
    {
      get;
      set;
    }
    
    /// <summary>
    /// This is kept as raw text. OptFldTable splits it on commas into a list.
    /// </summary>
    [XmlAttribute("location")]
    public string Location
    {
      get;
      set;
    }
    
    [XmlAttribute("description")]
    public string Description
    {
      get;
      set;
    }
    
    [XmlAttribute("allow_add")]
    public int AllowAdd
    {
      get;
      set;
    }
  }
}
