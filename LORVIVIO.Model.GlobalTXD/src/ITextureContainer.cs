/*
 * Defines a container of child textures keyed by stream name, with a current size, operations to
 * promote or move textures in and out, and callbacks that child textures raise when their
 * promotion or size changes.
 */
using System;
using LORVIVIO.Base.Collections;

namespace LORVIVIO.Model.GlobalTXD
{
    public interface ITextureContainer
    {
        /// <summary>
        /// 
        /// </summary>
        bool CanAcceptTextures { get; }

        /// <summary>
        /// 
        /// </summary>
        int CurrentSize { get; }

        /// <summary>
        /// All of the textures contained within this container
        /// </summary>
        ObservableDictionary<String, ITextureChild> Textures { get; }

        bool PromoteTextureHere(SourceTexture texture);
        bool MoveTextureHere(GlobalTexture texture);
        bool MoveTextureFromHere(GlobalTexture texture);

        /// <summary>
        /// SourceTexture calls this from its Promoted setter, and calls OnSizeChanged after reading
        /// its file length.
        /// </summary>
        void OnPromotionChanged(ITextureChild sender, bool promoted);

        void OnSizeChanged(ITextureChild sender, int size);

        bool ContainsTexture(String streamName);
    }
} // LORVIVIO.GlobalTXD
