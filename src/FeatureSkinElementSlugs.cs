/// <summary>
/// Identifies a skin element in one of two forms: by feature, resource and optional skin slugs, or
/// by a direct Unity object reference, with the constructor for one form leaving the other form's
/// members null. Equals, the typed Equals and == all compare the same four members. != simply
/// negates ==. The hash code uses only the slugs, so instances that differ only in their reference
/// share a hash, which is still consistent with equality.
/// </summary>
public class FeatureSkinElementSlugs {
	public FeatureSkinElementSlugs(string featureSlug, string resourceSlug, string skinSlug = null) {
		this.featureSlug = featureSlug;
		this.resourceSlug = resourceSlug;
		this.skinSlug = skinSlug;

		this.directReference = null;
	}

	public FeatureSkinElementSlugs(UnityEngine.Object directReference) {
		this.featureSlug = null;
		this.resourceSlug = null;
		this.skinSlug = null;

		this.directReference = directReference;
	}

	public string featureSlug { get; private set; }
	public string skinSlug { get; private set; }
	public string resourceSlug { get; private set; }
	public UnityEngine.Object directReference { get; private set; }

	public override bool Equals (object obj) {
		if (obj == null)
			return false;

		FeatureSkinElementSlugs cobj = obj as FeatureSkinElementSlugs;
		// Casting to object makes this a plain reference null check instead of a call to the
		// overloaded == operator.
		if ((object)cobj == null)
			return false;

		return (
			this.featureSlug == cobj.featureSlug &&
			this.resourceSlug == cobj.resourceSlug &&
			this.skinSlug == cobj.skinSlug &&
			this.directReference == cobj.directReference
		);
	}

	public bool Equals (FeatureSkinElementSlugs p) {
		if ((object)p == null)
			return false;

		return (
			this.featureSlug == p.featureSlug &&
			this.resourceSlug == p.resourceSlug &&
			this.skinSlug == p.skinSlug &&
			this.directReference == p.directReference
		);
	}

	public static bool operator == (FeatureSkinElementSlugs a, FeatureSkinElementSlugs b) {
		if (object.ReferenceEquals(a, b)) {
			return true;
		}

		if ((object)a == null || (object)b == null) {
			return false;
		}

		// Slugs compare by string value, while directReference goes through UnityEngine.Object's
		// own == operator.
		if (a.featureSlug != b.featureSlug || a.resourceSlug != b.resourceSlug || a.skinSlug != b.skinSlug || a.directReference != b.directReference) {
			return false;
		}

		return true;
	}

	public static bool operator != (FeatureSkinElementSlugs a, FeatureSkinElementSlugs b) {
		// this is also true for if only one is null, but not the other
		// so no null checks are needed in the actual code
		return !(a == b);
	}

	public override int GetHashCode () {
		// XOR ignores which field holds which value, so ("a", "b", "c") and ("c", "b", "a") hash
		// alike. Equality still tells them apart.
		return (this.featureSlug ?? string.Empty).GetHashCode() ^ (this.resourceSlug ?? string.Empty).GetHashCode() ^ (this.skinSlug ?? string.Empty).GetHashCode();
	}

	public override string ToString() {
		// Null members print as the literal text null so every slot in the message stays visible.
		return string.Format(
			"[FeatureSkinElementSlugs: featureSlug={0}, skinSlug={1}, resourceSlug={2}, reference={3}]",
			featureSlug == null ? "null" : featureSlug , 
			skinSlug == null ? "null" : skinSlug,
			resourceSlug == null ? "null" : resourceSlug,
			directReference == null ? "null" : directReference.ToString()
		) ;
	}
}
