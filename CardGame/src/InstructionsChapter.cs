/*
 * Holds the ordered pages of one titled instructions chapter and turns them on a parchment. Each
 * paging call moves CurrentPage and passes the page at that index to the parchment's SetComponent.
 * CurrentPage starts at -1, meaning no page shown yet, so the first PageForward shows page 0.
 * Pages are either ready-made components or texture names loaded as centred sprites, for example
 * through Convert from an intermediate chapter struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IntermediateStructs;

namespace CardGame {
    public class InstructionsChapter : PBComponent {
        public int CurrentPage { get; private set; }
        public int PageCount { get { return pageTextures.Count; } }

        public string Title { get; private set; }

        List<PBComponent> pageTextures;
        Tut_Parchment parchment;

        public InstructionsChapter(Tut_Parchment parent, string title) {
            this.Title = title;
            this.CurrentPage = -1;
            this.parchment = parent;
            pageTextures = new List<PBComponent>(0);
        }

        public static InstructionsChapter Convert(Tut_Parchment parent, Struct_Intermediate_Instructions_Chapter v) {
            InstructionsChapter ic = new InstructionsChapter(parent, v.Title);
            foreach (string s in v.Textures) {
                ic.AddPage(s);
            }

            return ic;
        }

        /// <summary>
        /// Returns the chapter to the before-first state without touching the parchment, so the
        /// next PageForward shows page 0 again.
        /// </summary>
        public void Validate() {
            CurrentPage = -1;
        }

        public void AddPage(PBComponent component) {
            pageTextures.Add(component);
        }

        public void AddPage(string texture) {
            Sprite sp = new Sprite();
            // Texture names are resolved inside the instructions-screen menu content folder.
            sp.LoadTexture("Menu//Instructions Screen//" + texture);
            sp.CenterOrigin();

            pageTextures.Add(sp);
        }

        public bool PageForward() {
            // Returns false on the last page, and every time on a chapter with no pages, leaving
            // CurrentPage unchanged.
            if ((CurrentPage + 1) >= pageTextures.Count) {
                //End
                return false;
            }
            CurrentPage++;
            parchment.SetComponent(pageTextures[CurrentPage]);

            return true;
        }

        /// <summary>
        /// Needs at least one page: with an empty list the index is -1 and the List indexer throws.
        /// </summary>
        public void PageToLast() {
            CurrentPage = pageTextures.Count - 1;
            parchment.SetComponent(pageTextures[CurrentPage]);
        }
        /// <summary>
        /// Also needs at least one page, otherwise index 0 throws.
        /// </summary>
        public void PageToFirst() {
            CurrentPage = 0;
            parchment.SetComponent(pageTextures[CurrentPage]);
        }

        public bool PageBackward() {
            // Returns false on page 0 and in the -1 state, so paging backward never returns to the
            // no-page state.
            if (CurrentPage <= 0) {
                //End
                return false;
            }
            CurrentPage--;
            parchment.SetComponent(pageTextures[CurrentPage]);

            return true;
        }
    }
}
