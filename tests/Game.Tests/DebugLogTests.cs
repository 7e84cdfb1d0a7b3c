/*
 * Checks the global Debug logger's per-category levels, the switch that drops uncategorised
 * messages, and DebugLevelSetter reading levels from a file. The constructor points Console.Out at
 * a StringWriter and Dispose puts the real writer back, so each test asserts on the text the
 * logger printed.
 */
using System;
using System.IO;
using GarroTix.Core;
using UnityEngine;
using Xunit;

/// <summary>The logger's category levels, set from the debug levels file.</summary>
public class DebugLogTests : IDisposable
{
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;

	public DebugLogTests()
	{
		Console.SetOut(output);
	}

	public void Dispose()
	{
		Console.SetOut(console);
		// The discard switch is static, so it is turned back off here for whatever runs next.
		global::Debug.DiscardUncategorisedMessages = false;
	}

	[Fact]
	public void CategoryLevelFiltersMessagesBelowIt()
	{
		global::Debug.SetCategoryLogLevel(DebugCategory.TX, LogLevel.WARN);
		global::Debug.Log(DebugCategory.TX, "tx debug");
		global::Debug.LogWarning(DebugCategory.TX, "tx warning");
		// NONE lets nothing through: even an error is dropped, where WARN kept the warning and
		// stopped the debug line.
		global::Debug.SetCategoryLogLevel(DebugCategory.TX, LogLevel.NONE);
		global::Debug.LogError(DebugCategory.TX, "tx error");

		string text = output.ToString();
		Assert.DoesNotContain("tx debug", text);
		Assert.Contains("tx warning", text);
		Assert.DoesNotContain("tx error", text);
	}

	[Fact]
	public void UncategorisedMessagesAreDiscardedButErrorsStay()
	{
		global::Debug.SetCategoryLogLevel(DebugCategory.UNSPECIFIED, LogLevel.DEBUG);
		global::Debug.DiscardUncategorisedMessages = true;
		global::Debug.L("plain note");
		global::Debug.LW("plain warning");
		// The category is at DEBUG, so only the discard switch keeps the note and the warning out;
		// the error is still printed.
		global::Debug.LogError("plain error");

		string text = output.ToString();
		Assert.DoesNotContain("plain note", text);
		Assert.DoesNotContain("plain warning", text);
		Assert.Contains("plain error", text);
	}

	[Fact]
	public void DebugLevelSetterReadsTheFileOverItsDefaults()
	{
		string file = Path.GetTempFileName();
		// The file holds a comment line, a line with no '=', and a lowercase category name. GUI
		// comes after the broken line and is still read, and "animation" still sets Animation.
		File.WriteAllText(file, "// levels\nTX=ERROR\nanimation=DEBUG\nbroken line\nGUI=INFO\n");
		GameObject holder = new GameObject("DebugLevels");
		// The object is inactive while the component is added, so the setter's startup runs at
		// SetActive(true), after SetupPath is set.
		holder.SetActive(false);
		DebugLevelSetter setter = holder.AddComponent<DebugLevelSetter>();
		setter.SetupPath = file;
		setter.DiscardUncategorisedMessages = false;
		holder.SetActive(true);

		Assert.Equal(LogLevel.ERROR, global::Debug.GetCategoryLogLevel(DebugCategory.TX));
		Assert.Equal(LogLevel.DEBUG, global::Debug.GetCategoryLogLevel(DebugCategory.Animation));
		Assert.Equal(LogLevel.INFO, global::Debug.GetCategoryLogLevel(DebugCategory.GUI));
		// A category the file does not name stays at NONE.
		Assert.Equal(LogLevel.NONE, global::Debug.GetCategoryLogLevel(DebugCategory.DanOnly));
		Assert.Contains("Debug levels setup file found", output.ToString());
		File.Delete(file);
	}
}
