using UnityEngine;
using System;
using System.Collections.Generic;

public class WordWrap {

	private static float widthRatio = 0;
	private static string before = string.Empty;
	private static int bombOutAt = 200;
	private static List<int> newlinePoss = new List<int>();
	private static int splitPos;

	public static string WrapText(string input, TextMesh textMesh, Collider fitWithin, bool overflow, bool indentFirstLines, TextMesh testText, out int numLines)
	{
		newlinePoss.Clear();

		before = string.Empty;
		int lines = 0;

		int i = 0;
		numLines = 0;

		string newLineKey = "\n";

		while(input.Length > 0 && i++ < bombOutAt)
		{
			//if textmesh height (in local space)
			//is larger than the fitwithin height (in local space)
			if(!overflow) {
				if(textMesh.renderer.bounds.size.y > fitWithin.bounds.size.y) {
					textMesh.text = before;
					return input;
				}
			}
			if(indentFirstLines && lines < 2)
			{
				input = "\t\t  " + input;
			}
	
			if(testText == null)
				testText = GUIController.me.wrapTestText;
			
			while(input.IndexOf(newLineKey) != -1)
			{
				int loc = input.IndexOf(newLineKey);
				input = input.Substring(0, loc) + input.Substring(loc + newLineKey.Length, input.Length - (loc + newLineKey.Length));
				newlinePoss.Add(loc);
			}
			
			testText.text = input;
			//the bounds of this one stays the same no matter what is in the test text.
			//the other box moves and detects. The box we fit it within doesn't move. It's what fits in it that's meant to fit in it.
			widthRatio = fitWithin.bounds.size.x / testText.renderer.bounds.size.x;

			if(widthRatio < 1) {
				splitPos = input.LastIndexOf(' ', (int)(widthRatio * input.Length)) + 1;

				string found = input.Substring(0, splitPos);
				testText.text = found;
				//do another check between the found string and the fitWithin with the measurement tape one layer in
				if(testText.renderer.bounds.size.x > fitWithin.bounds.size.x)
				{
					splitPos = found.LastIndexOf(' ', found.Length - 2) + 1;
					found = found.Substring(0, splitPos);
				}
				if(splitPos == 0) { //no space to split at: the word is broken at the box's edge
					splitPos = Mathf.Max(1, (int)(widthRatio * input.Length));
					found = input.Substring(0, splitPos);
				}
				if(newlinePoss.Count > 0 && newlinePoss[0] <= found.Length) { //the first line break within the line ends it
					before += found.Substring(0, newlinePoss[0]) + "\n";
					splitPos = newlinePoss[0];
					newlinePoss.RemoveAt(0);
				}
				else
					before += found + "\n";
				input = input.Substring(splitPos, input.Length - splitPos);
				for(int z = 0; z < (newlinePoss.Count); z++)
					newlinePoss[z] -= splitPos;
				textMesh.text = before + input;
				lines++;
				numLines = lines;
			} else {
				for(int z = newlinePoss.Count - 1; z >= 0; z--) //the rest's line breaks, taken out above, go back in
					input = input.Insert(newlinePoss[z], newLineKey);
				textMesh.text = before + input; break;
			}

			if(i == bombOutAt-1)
			Debug.LogWarning("WordWrapper hit bombOutAt! Something is very wrong.");
		}
		return string.Empty;
	} 
	public static string WrapText(string input, TextMesh textMesh, Collider fitWithin, bool overflow, bool indentFirstLines, TextMesh testText) {
		int i = 0;
		return WrapText(input, textMesh, fitWithin, overflow, indentFirstLines, testText, out i);
	}

	public static string WrapText(string input, TextMesh textMesh, Collider fitWithin, bool overflow, bool indentFirstLines) {
		return WrapText(input, textMesh, fitWithin, overflow, indentFirstLines, null);
	}
	public static string WrapText(string input, TextMesh textMesh, Collider fitWithin) {
		return WrapText(input, textMesh, fitWithin, false, false, null); //indentFirstLines = false because that doesn't really work
	}
	
	public static int WrapTextExact(string input, TextMesh textMesh, Collider fitWithin, TextMesh testText = null)
	{
		if(testText == null)
			testText = GUIController.me.wrapTestText;

		testText.text = input;
		testText.text = textMesh.text = string.Empty;

		int numLines = 0;

		string[] words = input.Split(' ');
		bool first = true;

		foreach(string word in words)
		{
			string lastTxt = testText.text;
			if(!first)
				testText.text += " ";
			testText.text += word;
			first = false;

			if(testText.renderer.bounds.size.x > fitWithin.bounds.size.x)
			{
				if(textMesh.text.Length > 0)
				{
					numLines++;
					textMesh.text += "\n";
				}
				textMesh.text += lastTxt;
				testText.text = word;
			}
		}

		if(testText.text.Length > 0)
		{
			if(textMesh.text.Length > 0)
			{
				numLines++;
				textMesh.text += "\n";
			}
			textMesh.text += testText.text;
		}
		return numLines;
	}
}
