/*
 * Reports whether an Animator's controller declares a parameter with this name and type; scans
 * parameters in order, returning false if none match.
 */
using UnityEngine;

public static class AnimatorExtensions {
    public static bool HasParameterOfType(this Animator self, string name, AnimatorControllerParameterType type) {
        var parameters = self.parameters;
        foreach (var currParam in parameters) {
            if (currParam.type == type && currParam.name == name) {
                return true;
            }
        }
        return false;
    }
}
