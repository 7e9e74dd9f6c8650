; A small 6502 program: changes the border colour, then counts in a loop
        * = $0801
start   lda #$01        ; a9 01
        sta $d020       ; 8d 20 d0
loop:   inx             ; e8
        bne loop        ; d0 fd
        rts             ; 60
