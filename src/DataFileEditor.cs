/*
 * Shows the game's XML data file as editable text. On enable it refreshes the local file, loads it
 * and shows it indented, with each attribute on its own line. Save parses the field back and
 * writes it to the same path, then reinitialises DataManager and the spiral's state. The collect
 * methods pass straight through to DataManager.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DataFileEditor : MonoBehaviour
{
	public InputField dataFileInputField;

	/// <summary>
	/// A null resolver keeps the load from fetching external DTDs or entities.
	/// </summary>
	private XmlDocument xmlDocument = new XmlDocument { XmlResolver = null };

	private void OnEnable()
	{
		Load();
	}

	public void Load()
	{
		try
		{
			DataManager.UpdateLocalDataFile();
			xmlDocument.Load(DataManager.DataPath);
			dataFileInputField.text = PrettyXml(xmlDocument.InnerXml);
		}
		catch (System.Exception e)
		{
			dataFileInputField.text = e.ToString();
		}
	}

	public void Save()
	{
		try
		{
			xmlDocument.InnerXml = dataFileInputField.text;
			xmlDocument.Save(DataManager.DataPath);
			DataManager.ReInit();
			Spiral.Instance.UpdateState();
		}
		catch
		{
			dataFileInputField.text = "Invalid XML!!! Go to some other settings and come back and try again ;)";
		}
	}

	public void CollectAllDots()
	{
		DataManager.CollectAllDots();
	}

	public void CollectAllSymbols()
	{
		DataManager.CollectAllSymbols();
	}

	private static string PrettyXml(string xml)
	{
		StringBuilder sb = new StringBuilder();

		var element = XElement.Parse(xml);
		var settings = new XmlWriterSettings();
		settings.OmitXmlDeclaration = true;
		settings.Indent = true;
		settings.NewLineOnAttributes = true;
		using (XmlWriter writer = XmlWriter.Create(sb, settings))
		{
			element.Save(writer);
		}
		return sb.ToString();
	}
}
