/*
 * Loads Excel conversion settings from two per-user registry keys and from the job options object
 * into the base class's name/value store, and writes them back. Reload, which the constructor
 * calls, fills the store from a fixed Excel key, then from a key whose path is read from the store
 * under BrewRegPath, then from m_oJobOpts. Update reverses this: it writes the same registry
 * names, copies store values into m_oJobOpts and saves it. Both registry helpers act on whatever
 * key the registryKey field holds at that moment. Reload, Restore and Update log exceptions
 * instead of throwing them.
 */
using System;
using Mirilix.SDK;
using Microsoft.Win32;
public class ExcelConversionSettings : AConversionSettings
{
  /// <summary>
  /// Reopened and closed once per registry block, so after Reload or Update it refers to a closed
  /// key and only the helpers called inside an open block may use it.
  /// </summary>
  private RegistryKey registryKey;
  public ExcelConversionSettings()
  {
    // A new instance starts with its store already filled.
    Reload();
  }
  public override bool Equals(object obj)
  {
    return base.Equals(obj);
  }
  public override int GetHashCode()
  {
    return base.GetHashCode();
  }
  public override void Reload()
  {
    try
    {
      base.Initialize("Excel.plugin");
      // CreateSubKey opens the key or creates it if absent. registryKey must be assigned before
      // the ReadRegistryValue calls, because the registry methods read this field.
      registryKey = Registry.CurrentUser.CreateSubKey("Software\\Mirilix Software\\Pushbutton PDF\\Office\\Excel");
      if (registryKey != null)
      {
        ReadRegistryValue("TransferHyperlinks", "1");
        ReadRegistryValue("TransferHyperlinkBookmarks", "0");
        ReadRegistryValue("TransferFileProperties", "1");
        ReadRegistryValue("TransferBookmarks", "1");
        ReadRegistryValue("EnableBookmarks", "1");
        ReadRegistryValue("WhatToPlot", "0");
        ReadRegistryValue("UseLastFolder", "1");
        ReadRegistryValue("LastFolder", "");
        ReadRegistryValue("ProjectsFolder", DEFAULT_PROJECTS_FOLDER);
        registryKey.Close();
      }
      // The second key's path comes from the store, not a constant; if it is null, CreateSubKey
      // throws, and the catch below logs it, so the later values and the job options are never
      // loaded.
      var regPath = GetString("BrewRegPath");
      registryKey = Registry.CurrentUser.CreateSubKey(regPath);
      if (registryKey != null)
      {
        ReadRegistryValue("OpenInViewer", "1");
        ReadRegistryValue("LineQuality", "0");
        ReadRegistryValue("PromptForFileName", "1");
        ReadRegistryValue("DeleteTargetPs", "1");
        ReadRegistryValue("DefaultFileType", ".pdf");
        ReadRegistryValue("ColorDepth", "4");
        registryKey.Close();
      }
      // Store names differ from the job option property names, and Update reads these same names
      // back, so a renamed entry must be changed in both methods.
      Set("ImageCompType", m_oJobOpts.ImageCompression);
      Set("ImageJpegQuality", m_oJobOpts.JpegQuality);
      Set("ImageResDPI", m_oJobOpts.ImageResolution);
      Set("ImageAliasText", m_oJobOpts.ImageAliasingText);
      Set("ImageAliadGraphics", m_oJobOpts.ImageAliasingGraphics);
      Set("LineMergeOn", m_oJobOpts.LineMergeOn);
      Set("LineMergeBlendMode", m_oJobOpts.BlendMode);
      Set("LineMergeAlpha", m_oJobOpts.BlendAlpha);
      Set("PDFPostProcess", m_oJobOpts.PDFPostProcess);
      Set("PDFVersion", m_oJobOpts.PDFVersion);
      Set("PDFProcessMask", m_oJobOpts.PDFProcessMasks);
      Set("PDFFixStripedImags", m_oJobOpts.PDFFixStripedImages);
      Set("PDFOptimizeSolidImages", m_oJobOpts.PDFOptimizeSolidColorImages);
      Set("PDFTextClippingRemove", m_oJobOpts.PDFRemoveTextClipping);
      UpdateSettings();
    }
    catch (Exception ex)
    {
      PushbuttonPub.log.Err("PbExcel.ExcelConversionSettings.Reload()", null, ex);
    }
  }
  public override void Restore()
  {
    try
    {
      RestoreSettings();
    }
    catch (Exception ex)
    {
      PushbuttonPub.log.Err("PbExcel.ExcelConversionSettings.Restore()", null, ex);
    }
  }
  public override string ToString()
  {
    return base.ToString();
  }
  public override int Update()
  {
    try
    {
      UpdateSettings();
      registryKey = Registry.CurrentUser.CreateSubKey("Software\\Mirilix Software\\Pushbutton PDF\\Office\\Excel");
      if (registryKey != null)
      {
        // Values are written as strings, which matches the string cast in ReadRegistryValue.
        WriteRegistryValue("TransferHyperlinks");
        WriteRegistryValue("TransferHyperlinkBookmarks");
        WriteRegistryValue("TransferFileProperties");
        WriteRegistryValue("TransferBookmarks");
        WriteRegistryValue("WhatToPlot");
        WriteRegistryValue("EnableBookmarks");
        WriteRegistryValue("UseLastFolder");
        WriteRegistryValue("LastFolder");
        WriteRegistryValue("ProjectsFolder");
        registryKey.Close();
      }
      var regPath = GetString("BrewRegPath");
      registryKey = Registry.CurrentUser.CreateSubKey(regPath);
      if (registryKey != null)
      {
        WriteRegistryValue("OpenInViewer");
        WriteRegistryValue("LineQuality");
        WriteRegistryValue("PromptForFileName");
        WriteRegistryValue("DeleteTargetPs");
        WriteRegistryValue("DefaultFileType");
        WriteRegistryValue("ColorDepth");
        registryKey.Close();
      }
      m_oJobOpts.ImageCompression = (GetInt("ImageCompType"));
      m_oJobOpts.JpegQuality = (GetInt("ImageJpegQuality"));
      m_oJobOpts.ImageResolution = (GetInt("ImageResDPI"));
      m_oJobOpts.ImageAliasingText = (GetInt("ImageAliasText"));
      m_oJobOpts.ImageAliasingGraphics = (GetInt("ImageAliadGraphics"));
      m_oJobOpts.LineMergeOn = (GetBool("LineMergeOn"));
      m_oJobOpts.BlendMode = (GetInt("LineMergeBlendMode"));
      m_oJobOpts.BlendAlpha = (GetDouble("LineMergeAlpha"));
      m_oJobOpts.PDFPostProcess = (GetBool("PDFPostProcess"));
      m_oJobOpts.PDFVersion = (GetInt("PDFVersion"));
      m_oJobOpts.PDFProcessMasks = (GetBool("PDFProcessMask"));
      m_oJobOpts.PDFFixStripedImages = (GetBool("PDFFixStripedImags"));
      m_oJobOpts.PDFOptimizeSolidColorImages = (GetBool("PDFOptimizeSolidImages"));
      m_oJobOpts.PDFRemoveTextClipping = (GetBool("PDFTextClippingRemove"));
      // Runs only if every step above succeeded, because any exception jumps to the catch before
      // Save.
      m_oJobOpts.Save();
    }
    catch (Exception ex)
    {
      PushbuttonPub.log.Err("PbExcel.ExcelConversionSettings.Update()", null, ex);
      // Callers get -1 on failure and 0 on success.
      return -1;
    }
    return 0;
  }
  private void ReadRegistryValue(string name, object defaultValue)
  {
    string value = null;
    try
    {
      // GetValue returns the default when the name is missing; a value stored as a non-string type
      // fails the cast, and the catch uses the default instead, so a DWORD TransferHyperlinks of 0
      // still loads as "1".
      value = ((string)(registryKey.GetValue(name, defaultValue)));
    }
    catch (Exception)
    {
      value = (string)(defaultValue);
    }
    // Only a null default yields null here; an empty string, such as the LastFolder default, is
    // still stored.
    if (value != null) {  Set(name, value); }
  }
  private void WriteRegistryValue(string name)
  {
    var value = GetString(name);
    // A name with no value in the store is skipped, leaving the existing registry value in place.
    if (value != null)
    {
      try
      {
        // Write failures are swallowed, so Update still returns 0 when a value was not saved.
        registryKey.SetValue(name, value);
      }
      catch (Exception)
      {
      }
    }
  }
}
