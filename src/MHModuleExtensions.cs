/// <summary>
/// Converts an array of module properties into a plain array of the matching type by reading each
/// property's AsString, AsInt, AsBool, AsFloat or AsDouble accessor. The result keeps the input's
/// length and order, so index i of the output comes from element i. A null array returns null and
/// an empty one returns an empty array; a null element throws NullReferenceException when its
/// accessor is read. No parsing happens here; each accessor does the conversion.
/// </summary>
public static class MHModuleExtensions
{
	public static string[] AsStringArray(this Jalbelio.Framework.Modules.MHModuleProperty[] originalArray){
		if(originalArray == null){
			return null;
		}
		var stringArray = new string[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++) {
			stringArray[i] = originalArray[i].AsString;
		}
		return stringArray;
	}	

	public static int[] AsIntArray(this Jalbelio.Framework.Modules.MHModuleProperty[] originalArray){
		if(originalArray == null){
			return null;
		}
		var intArray = new int[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++) {
			intArray[i] = originalArray[i].AsInt;
		}
		return intArray;
	}	

	public static bool[] AsBoolArray(this Jalbelio.Framework.Modules.MHModuleProperty[] originalArray){
		if(originalArray == null){
			return null;
		}
		var boolArray = new bool[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++) {
			boolArray[i] = originalArray[i].AsBool;
		}
		return boolArray;
	}	

	public static float[] AsFloatArray(this Jalbelio.Framework.Modules.MHModuleProperty[] originalArray){
		if(originalArray == null){
			return null;
		}
		var floatArray = new float[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++) {
			floatArray[i] = originalArray[i].AsFloat;
		}
		return floatArray;
	}

	public static double[] AsDoubleArray(this Jalbelio.Framework.Modules.MHModuleProperty[] originalArray){
		if(originalArray == null){
			return null;
		}
		var doubleArray = new double[originalArray.Length];
		for (int i = 0; i < originalArray.Length; i++) {
			doubleArray[i] = originalArray[i].AsDouble;
		}
		return doubleArray;
	}
}
