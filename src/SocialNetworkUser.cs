/*
 * Holds one social-network user's identity and converts it to and from plain dictionaries. Two
 * input shapes exist: the game's short-key form ("id", "nm", "em", "pc", "pid"), read by the
 * dictionary constructor and written by Encode, and Facebook API data, read by
 * CreateFromFacebookAPIData. The list helpers map whole lists through Encode and the constructor.
 * The platform is not part of the encoded form, so the caller supplies it when decoding.
 */
using GarleVel.Player;
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Utils;

public class SocialNetworkUser : DictionaryEncodable
{
    public SocialNetworkUser()
    {
    }

    /// <summary>
    /// Reads the short-key form; a missing "nm" becomes "Player", and missing "em", "pc" or "pid"
    /// become null.
    /// </summary>
    public SocialNetworkUser( GamePlatform socialPlatform, Dictionary< string, object > data )
    {
        platform    = socialPlatform;
        id          = DataAccessHelper.GetString( "id", data );
        name        = DataAccessHelper.GetString( "nm", data, "Player" );
        email       = DataAccessHelper.GetString( "em", data, null );
        pictureURL  = DataAccessHelper.GetString( "pc", data, null );
        playerId    = DataAccessHelper.GetString( "pid", data, null );
    }

    /// <summary>
    /// Facebook data carries no player ID, so PlayerID stays unset here and must be assigned later
    /// for lookups by player ID to find this user.
    /// </summary>
    public static SocialNetworkUser CreateFromFacebookAPIData( Dictionary< string, object > data )
    {
        SocialNetworkUser user  = new SocialNetworkUser();
        user.platform           = GamePlatform.Facebook;
        user.id                 = DataAccessHelper.GetString( "id", data );
        user.name               = DataAccessHelper.GetString( "name", data, "Player" );
        user.email              = DataAccessHelper.GetString( "email", data, null );

        // picture
        if ( data.ContainsKey( "picture" ) )
        {
            // The picture URL is nested as picture → data → url; it is read only when both levels
            // are present.
            Dictionary< string, object > picture = data[ "picture" ] as Dictionary< string, object >;

            if ( picture.ContainsKey( "data" ) )
            {
                Dictionary< string, object > sets = picture[ "data" ] as Dictionary< string, object >;

                user.pictureURL = DataAccessHelper.GetString( "url", sets );
            }
        }

        return user;
    }

    /// <summary>
    /// Encodes each user in order, producing the short-key dictionaries that CreateFromEncodedList
    /// reads back.
    /// </summary>
    public static List< object > CreateEncodedList( IList< SocialNetworkUser > users )
    {
        List< object > encodedUserList = new List< object >();

        for ( int i = 0; i < users.Count; ++i )
        {
            encodedUserList.Add( users[ i ].Encode() );
        }

        return encodedUserList;
    }

    /// <summary>
    /// Every decoded user gets the same platform, since Encode does not store one.
    /// </summary>
    public static IList< SocialNetworkUser > CreateFromEncodedList( GamePlatform platform, List< object > data )
    {
        IList< SocialNetworkUser > users = new ELNERO_List< SocialNetworkUser >();

        for ( int i = 0; i < data.Count; ++i )
        {
            users.Add( new SocialNetworkUser( platform, data[ i ] as Dictionary< string, object > ) );
        }

        return users;
    }

    /// <summary>
    /// ID of the SN user container
    /// </summary>
    private string id;
    /// <summary>
    /// Assigned Player ID from the game server
    /// </summary>
    private string playerId;
    /// <summary>
    /// Name of the SN user
    /// </summary>
    private string name;
    /// <summary>
    /// Email of the SN user
    /// </summary>
    private string email;
    /// <summary>
    /// Platform on which the SN user originated
    /// </summary>
    private GamePlatform platform;
    /// <summary>
    /// URL pointing to the picture of the SN user
    /// </summary>
    private string pictureURL;

    public string ID
    {
        get { return id; }
        set { id = value; }
    }
    public string PlayerID
    {
        get { return playerId; }
        set { playerId = value; }
    }
    public string Email
    {
        get { return email; }
        set { email = value; }
    }
    public string Name
    {
        get { return name; }
        set { name = value; }
    }
    public string PictureURL
    {
        get { return pictureURL; }
        set { pictureURL = value; }
    }
    public GamePlatform Platform
    {
        get { return platform; }
        set { platform = value; }
    }

    /// <summary>
    /// "id" and "nm" are always written, even when null; "em", "pc" and "pid" are left out when
    /// null or empty. For example, a user named Ann with no email encodes to just id and nm, and
    /// decoding that gives a null Email.
    /// </summary>
    public IDictionary< string, object > Encode()
    {
        Dictionary< string, object > encodedData = new Dictionary< string, object >();

        encodedData[ "id" ]       = id;
        encodedData[ "nm" ]     = name;

        if ( string.IsNullOrEmpty( email ) == false )
        {
            encodedData[ "em" ] = email;
        }

        if ( string.IsNullOrEmpty( pictureURL ) == false )
        {
            encodedData[ "pc" ]     = pictureURL;
        }

        if ( string.IsNullOrEmpty( playerId ) == false )
        {
            encodedData[ "pid" ]    = playerId;
        }


        return encodedData;
    }
}
