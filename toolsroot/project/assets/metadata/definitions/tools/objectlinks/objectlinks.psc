<?xml version="1.0" encoding="UTF-8"?>
<!-- Object links (LORVIVIO.ObjectLinks): one LinkObject a .rlnk file under metadata/objectLinks. -->
<ParserSchema>
  <enumdef type="LinkChannel">
    <enumval name="LinkChannelSceneLod" value="0"/>
    <enumval name="LinkChannelDrawableLod" value="1"/>
    <enumval name="LinkChannelRenderSim" value="2"/>
    <enumval name="LinkChannelClothCollision" value="3"/>
    <enumval name="LinkChannelUnused" value="4"/>
    <enumval name="LinkChannelCombinerMesh" value="5"/>
    <enumval name="LinkChannelShadowMesh" value="6"/>
    <enumval name="LinkChannelCustomHelper" value="7"/>
  </enumdef>
  <enumdef type="LinkChannelCategory">
    <enumval name="LinkChannelCatNone" value="0"/>
    <enumval name="LinkChannelCatPS3" value="1"/>
    <enumval name="LinkChannelCatXBOX" value="2"/>
    <enumval name="LinkChannelCatPC" value="3"/>
  </enumdef>
  <structdef type="ObjectLink">
    <string name="Name" type="atString"/>
    <string name="Guid" type="atString"/>
    <string name="AssetPath" type="atString"/>
  </structdef>
  <structdef type="ObjectLinkChannel">
    <string name="Name" type="atString"/>
    <enum name="Channel" type="LinkChannel"/>
    <enum name="ChannelCategory" type="LinkChannelCategory"/>
    <struct name="Parent" type="ObjectLink"/>
    <array name="Children" type="atArray"><struct type="ObjectLink"/></array>
  </structdef>
  <structdef type="LinkObject">
    <string name="Name" type="atString"/>
    <string name="Guid" type="atString"/>
    <string name="AssetPath" type="atString"/>
    <string name="AssetType" type="atString"/>
    <array name="Channels" type="atArray"><struct type="ObjectLinkChannel"/></array>
  </structdef>
</ParserSchema>
