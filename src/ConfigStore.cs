/*
 * Holds a project's store settings and Android keystore values as serialized fields. Each value is
 * exposed through a property, and it builds the full store URL from a base and an id.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// ConfigManager.ConfigStore loads the instance of this class named ConfigStore from Resources.
/// </summary>
public class ConfigStore : ConfigBase {

    [SerializeField]
    protected string store_package_prefix = string.Empty;

    [SerializeField]
    protected string store_url_id = string.Empty;
    [SerializeField]
    protected string store_url_base = string.Empty;
    [SerializeField]
    protected string android_keystore_alias = string.Empty;
    [SerializeField]
    protected string android_keystore_password = string.Empty;
    [SerializeField]
    protected string android_keystore_filename = string.Empty;
    
    /// <summary>
    /// Every setter in this class calls RejectChange first and then stores the value; reads have no
    /// side effects.
    /// </summary>
    public string Store_package_prefix
    {
        get
        {
            return store_package_prefix;
        }
        set
        {
            RejectChange();
            store_package_prefix = value;
        }
    }

    public string Store_url_id
    {
        get
        {
            return store_url_id;
        }
        set
        {
            RejectChange();
            store_url_id = value;
        }
    }

    public string Store_url_base
    {
        get
        {
            return store_url_base;
        }
        set
        {
            RejectChange();
            store_url_base = value;
        }
    }


    public string Android_keystore_alias
    {
        get
        {
            return android_keystore_alias;
        }
        set
        {
            RejectChange();
            android_keystore_alias = value;
        }
    }

    public string Android_keystore_password
    {
        get
        {
            return android_keystore_password;
        }
        set
        {
            RejectChange();
            android_keystore_password = value;
        }
    }

    public string Android_keystore_filename
    {
        get
        {
            return android_keystore_filename;
        }
        set
        {
            RejectChange();
            android_keystore_filename = value;
        }
    }

    /// <summary>
    /// Plain concatenation with no separator added. A base of store/app/ and an id of 42 give
    /// store/app/42, but a base without its trailing slash gives store/app42. An empty id returns
    /// the base alone.
    /// </summary>
    public string GetFullStoreUrl()
    {
        return Store_url_base + Store_url_id;
    }
}
