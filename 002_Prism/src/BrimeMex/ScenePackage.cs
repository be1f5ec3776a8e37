/*
 * Holds a version number, default 1, and a list of saved scenes.
 */
using System;
using System.Collections.Generic;

namespace BrimeMex;

public sealed class ScenePackage {
	public int Version { get; set; } = 1;
	public List<SavedScene> Scenes { get; set; } = [];
}
