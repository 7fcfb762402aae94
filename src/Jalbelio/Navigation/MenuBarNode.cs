/*
 * Navigation node that attaches the menu bar modal to a screen, choosing the normal or
 * no-reshuffle prefab from MenuBarTowerStyle. While attached, it listens for the tower end-game
 * curtain animation and closes its screen on any loss or when isHOFReset is set. Resume forwards
 * to the MenuBarTower component captured in CustomModalSetup. Detaching removes every listener
 * this node registered.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Tower;
using Jalbelio.TelvoZo;
using UnityEngine;
using Jalbelio.Framework.Modules;
using AlraVex;

namespace Jalbelio.Navigation
{
    public class MenuBarNode : Node
    {
        MenuBarTower menuBarTower;

        public override bool IsValid( object args )
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args )
        {
            EventBus.Instance.AddListener<TowerChannel.TowerCourtainEndGameAnimationFinished>( this, AtTheTowerAnimationFinished );

            AttachModalWithCallback( GetResourceSlug( GetMenuBarSlug() ), screen );
        }

        protected override void CustomModalSetup( GameObject go )
        {
            menuBarTower = go.GetComponent<MenuBarTower>();
        }
        
        public override void Resume( object args )
        {
            menuBarTower.AtResume();
        }

        public override void Deattach( MHScreen screen, object args )
        {
            EventBus.Instance.RemoveAllListeners( this );
        }

        private void AtTheTowerAnimationFinished( TowerChannel.TowerCourtainEndGameAnimationFinished e )
        {
            if( e.gameResult.IsAnyLose() || e.isHOFReset ) eventBus.Publish( new NavigationChannel.Close( screen ) );
        }

        public override string GetFeatureSlug()
        {
            return "MenuBar";
        }

        /// <summary>
        /// Falls back to "MenuBar" when no style instance exists. Both Attach and GetResourcePaths
        /// call this, so the required resource matches the prefab that gets attached.
        /// </summary>
        private string GetMenuBarSlug()
        {
            string prefabSlug = "MenuBar";
            if(MenuBarTowerStyle.Instance != null)
            {
                if (MenuBarTowerStyle.Instance.noReshuffleButton)
                { // if it's transformed version.
                    prefabSlug = "MenuBarNoReshuffle";
                }
            }

            return prefabSlug;
        }

		public override NodeResources GetResourcePaths()
        {
            return new NodeResources( new List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug(GetMenuBarSlug()) ,ResourceType.Required)
            });
        }
    }
}
