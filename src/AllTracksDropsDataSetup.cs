/*
 * Fills a caller-supplied dictionary with the purchasable drops of five tracks, keyed by the track
 * index constants below. Each track gets a STICKER list and a BULLET list of two drops each,
 * priced 1 and 3 for stickers and 2 and 4 for bullets. The constructor builds one Drop at a time
 * in the curDrop field and hands it to AddCurDrop. AddCurDrop loads the drop's assets from the
 * folder named by the track field, so track must be set before that track's drops are added.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Constructing an instance does all the work; afterwards the object holds only its last curDrop
/// and track values.
/// </summary>
public class AllTracksDropsDataSetup {
/// <summary>
/// These indices are the outer dictionary keys. Tracks are inserted in the order 0, 2, 4, 3, 1,
/// which does not affect lookup by key.
/// </summary>
public const int skeletonTrackIdx = 3;
public const int candyTrackIdx = 4;
public const int westernTrackIdx = 2;
public const int tentacleTrackIdx = 0;
public const int lavaTrackIdx = 1;
/// <summary>
/// Scratch state shared between the constructor and AddCurDrop: curDrop is the drop being built and
/// track is the Resources subfolder of the current track.
/// </summary>
Drop curDrop;
string track;

/// <summary>
/// Dictionary.Add throws if the passed dictionary already holds any of the five track indices, so
/// it must start without them.
/// </summary>
public AllTracksDropsDataSetup( Dictionary<int, Dictionary<DROP_TYPE, List<Drop>>> AllTracksDropsData )
{
	// OCTO
	track = "Octo";
	Dictionary<DROP_TYPE, List<Drop>> track0 = new Dictionary<DROP_TYPE, List<Drop>>();
	
	// stickers
	List<Drop> stickers = new List<Drop>();
	// The list is registered before it is filled. The dictionary keeps this same list reference,
	// so drops added afterwards appear under the key.
	track0.Add( DROP_TYPE.STICKER, stickers );
		curDrop = new Drop();
		curDrop.name = "Sticker1-Coral";
		curDrop.cost = 1;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers );
		
		curDrop = new Drop();
		curDrop.name = "Sticker2-Urchin";
		curDrop.cost = 3;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers );

	// bullets
	List<Drop> bullets = new List<Drop>();
	track0.Add( DROP_TYPE.BULLET, bullets );
		curDrop = new Drop();
		curDrop.name = "Bullet1-Bullet";
		curDrop.cost = 2;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets );
		
		curDrop = new Drop();
		curDrop.name = "Bullet2-Skull";
		curDrop.cost = 4;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets );
	
	AllTracksDropsData.Add( tentacleTrackIdx, track0 );
	
	// WESTERN
	track = "Western";
	Dictionary<DROP_TYPE, List<Drop>> track2 = new Dictionary<DROP_TYPE, List<Drop>>();
	
	// stickers
	List<Drop> stickers2 = new List<Drop>();
	track2.Add( DROP_TYPE.STICKER, stickers2 );
		curDrop = new Drop();
		curDrop.name = "Sticker1-Barrel";
		curDrop.cost = 1;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers2 );
		
		curDrop = new Drop();
		curDrop.name = "Sticker2-Cactus";
		curDrop.cost = 3;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers2 );
			

	// bullets
	List<Drop> bullets2 = new List<Drop>();
	track2.Add( DROP_TYPE.BULLET, bullets2 );
		curDrop = new Drop();
		curDrop.name = "Bullet1-Tumbleweed";
		curDrop.cost = 2;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets2 );
		
		curDrop = new Drop();
		curDrop.name = "Bullet2-Horse";
		curDrop.cost = 4;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets2 );

	AllTracksDropsData.Add( westernTrackIdx, track2 );

	// CANDY
	track = "Candy";
	Dictionary<DROP_TYPE, List<Drop>> track4 = new Dictionary<DROP_TYPE, List<Drop>>();
	
	// stickers
	List<Drop> stickers4 = new List<Drop>();
	track4.Add( DROP_TYPE.STICKER, stickers4 );
		curDrop = new Drop();
		curDrop.name = "Sticker1-Gingerbread";
		curDrop.cost = 1;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers4 );
	
		curDrop = new Drop();
		curDrop.name = "Sticker2-Tooth";
		curDrop.cost = 3;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers4 );

	// bullets
	List<Drop> bullets4 = new List<Drop>();
	track4.Add( DROP_TYPE.BULLET, bullets4 );
		curDrop = new Drop();
		curDrop.name = "Bullet1-Gingerbread";
		curDrop.cost = 2;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets4 );
	
		curDrop = new Drop();
		curDrop.name = "Bullet2-Tooth";
		curDrop.cost = 4;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets4 );
	
	AllTracksDropsData.Add( candyTrackIdx, track4 );

	// SKELETON
	track = "Spine";
	// The skeleton track reads its assets from the Spine folder. Its bullets, like the lava
	// track's, reuse names from the candy track, but each still loads from its own folder because
	// the track field differs.
	Dictionary<DROP_TYPE, List<Drop>> track3 = new Dictionary<DROP_TYPE, List<Drop>>();
	
	// stickers
	List<Drop> stickers3 = new List<Drop>();
	track3.Add( DROP_TYPE.STICKER, stickers3 );
		curDrop = new Drop();
		curDrop.name = "Sticker1-BoneSaw";
		curDrop.cost = 1;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers3 );

		curDrop = new Drop();
		curDrop.name = "Sticker3-Scalpel";
		curDrop.cost = 3;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers3 );

	// bullets
	List<Drop> bullets3 = new List<Drop>();
	track3.Add( DROP_TYPE.BULLET, bullets3 );
		curDrop = new Drop();
		curDrop.name = "Bullet1-Gingerbread";
		curDrop.cost = 2;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets3 );
	
		curDrop = new Drop();
		curDrop.name = "Bullet2-Tooth";
		curDrop.cost = 4;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets3 );

	AllTracksDropsData.Add( skeletonTrackIdx, track3 );
	

	// LAVA
	track = "Lava";
	Dictionary<DROP_TYPE, List<Drop>> track1 = new Dictionary<DROP_TYPE, List<Drop>>();
	
	// stickers
	List<Drop> stickers1 = new List<Drop>();
	track1.Add( DROP_TYPE.STICKER, stickers1 );
		curDrop = new Drop();
		curDrop.name = "Sticker1-BoneSaw";
		curDrop.cost = 1;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers1 );

		curDrop = new Drop();
		curDrop.name = "Sticker2-Tooth";
		curDrop.cost = 3;
		curDrop.dropType = DROP_TYPE.STICKER;
		AddCurDrop( stickers1 );
	
	// bullets
	List<Drop> bullets1 = new List<Drop>();
	track1.Add( DROP_TYPE.BULLET, bullets1 );
		curDrop = new Drop();
		curDrop.name = "Bullet1-Gingerbread";
		curDrop.cost = 2;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets1 );
	
		curDrop = new Drop();
		curDrop.name = "Bullet2-Tooth";
		curDrop.cost = 4;
		curDrop.dropType = DROP_TYPE.BULLET;
		AddCurDrop( bullets1 );

	AllTracksDropsData.Add( lavaTrackIdx, track1 );

}

/// <summary>
/// Completes curDrop and appends it. All three assets share the path Drops/&lt;track&gt;/..., e.g.
/// track Western and name Bullet2-Horse give Drops/Western/Prefabs/Bullet2-Horse for the prefab.
/// </summary>
void AddCurDrop( List<Drop> list )
{
	// Resources.Load returns null when nothing exists at the path, and the as cast gives null for
	// an asset of another type, so a missing asset leaves its field null rather than failing.
	curDrop.prefab = Resources.Load( "Drops/" + track + "/Prefabs/" + curDrop.name ) as GameObject;
	curDrop.icon = Resources.Load( "Drops/" + track + "/Icons/" + curDrop.name ) as Texture;
	// The off-state icon sits beside the normal icon with a -off suffix, e.g. Sticker1-Coral-off.
	curDrop.iconOff = Resources.Load( "Drops/" + track + "/Icons/" + curDrop.name + "-off" ) as Texture;
	list.Add( curDrop );
}

}
